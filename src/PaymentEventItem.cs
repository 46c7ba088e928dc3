/*
 * Shows one payment event row: the target amount, the amount paid so far with a progress bar, and
 * a status text. Init with data stores the event and join records, shows the row and fills it.
 * Init with no arguments only sets up the nodes and hides the row. The info button opens the
 * reward info panel for the stored event item.
 */
using System;
using App.Net;
using UnityEngine;

public class PaymentEventItem : MonoBehaviour
{
    private System.Collections.Generic.Dictionary<string, App.UI.UnityNode> nodes = null;
    private EventItem eventItem = null;
    private EventJoin.Item eventJoinItem = null;

    private App.Enum.PAYMENT_EVENT_GROUP_TYPE eventGroup = App.Enum.PAYMENT_EVENT_GROUP_TYPE.ORDINARY_TIMES;
    public void Init(EventItem eventItem, EventJoin.Item eventJoinItem, App.Enum.PAYMENT_EVENT_GROUP_TYPE group)
    {
        if (null == nodes)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
            SetClickEvent();
        }

        this.gameObject.SetActive(true);
        this.eventItem = eventItem;
        this.eventJoinItem = eventJoinItem;
        eventGroup = group;
        SetData();
    }
    /// <summary>
    /// Hides the row without changing the stored event data.
    /// </summary>
    public void Init()
    {
        if (null == nodes)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
            SetClickEvent();

        }
        this.gameObject.SetActive(false);
    }

    private void SetData()
    {

        // The HOLIDAY group shows the special background, and every other group shows the default
        // one.
        nodes["GODefaultBGGrp"].GameObject.SetActive(eventGroup != App.Enum.PAYMENT_EVENT_GROUP_TYPE.HOLIDAY);
        nodes["GOSpecialBGGrp"].GameObject.SetActive(eventGroup == App.Enum.PAYMENT_EVENT_GROUP_TYPE.HOLIDAY);

        // "n0" formats with group separators and no decimals, for example 10000 becomes 10,000.
        nodes["LBPayment"].Label.text = "~ " + eventItem.value.ToString("n0"); //결제 금액

        UISlider sliderBar = nodes["GOProgressBarBG"].GameObject.GetComponent<UISlider>();
        long currValue = eventJoinItem.value;
        long totalValue = eventItem.value;

        // Progress is capped at the target, so paying 15000 toward 10000 shows 10,000/10,000 and a
        // full slider.
        if (currValue > totalValue) currValue = totalValue;

        nodes["LBPaymentCnt"].Label.text = currValue.ToString("n0") + "/" + totalValue.ToString("n0"); //결제 진행률

        float progressValue = (float)currValue / (float)totalValue;

        sliderBar.value = progressValue;

        //0:진행중 1:완료보상가능, 2:보상완료
        if (eventJoinItem.state == 2)
        {
            nodes["LBPaymentCheck"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_6"); // 지급완료
        }
        else
        {
            // States 0 and 1 both show the UI_Event_7 text.
            nodes["LBPaymentCheck"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_7"); // 진행중
        }
        SetIconImage();
    }
    void SetIconImage()
    {


        string icon = "Icon_Event_01";
        // Images 1 to 6 map to Icon_Event_01 to Icon_Event_06, and any other value falls back to
        // Icon_Event_01; image 4 gives Icon_Event_04.
        if (1 <= eventItem.image && eventItem.image <= 6)
            icon = "Icon_Event_0" + eventItem.image;

        nodes["SPIcon"].Sprite.spriteName = icon;
    }

    private void SetClickEvent()
    {
        // Clearing the list first leaves OnClickInfo as the only handler on the button.
        nodes["GOInfoBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOInfoBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickInfo);
    }
    public void OnClickInfo()
    {
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.EVENT_REWARD_INFO_PANEL, eventItem);
    }


}
