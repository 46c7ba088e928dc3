/*
 * Shows one game-speed buff shop entry: its texts and price, and one of four button groups chosen
 * from BuffShop state and the user's diamonds. Init caches child nodes on first use and fills the
 * view. Update runs the cooldown countdown each frame while isTimer is set. A click starts a
 * diamond or ad purchase, and isJob blocks further clicks until Next receives the result.
 */
using App.Enum;
using App.UI;
using Core.Utils;
using System.Collections.Generic;
using TBL.Data;
using UnityEngine;

public class GameSpdSaleItem : MonoBehaviour
{
    Dictionary<string, UnityNode> nodes;
    TBL.Data.CShop item;

    bool isTimer;
    /// <summary>
    /// Set by BtnClick and cleared in Next, so only one purchase request is in flight at a time.
    /// </summary>
    bool isJob = false;

    /// <summary>
    /// Zero makes ResetEventIcon skip its time check; Init resets it to zero.
    /// </summary>
    long eventEndTime;

    public void Init(TBL.Data.CShop item)
    {
        this.item = item;

        eventEndTime = 0;
        // Nodes are looked up only once; later Init calls reuse them.
        if (nodes == null) nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
        SetData();
        SetBtn();
    }

    public void Update()
    {
        if(isTimer == true) RunTimer();
        ResetEventIcon();
    }

    private void SetData()
    {
        SetInfo();
        SetBtn();
    }

    private void SetInfo()
    {
        nodes["LBLFTitle"].Label.text = item.Name;
        nodes["SPIcon"].Sprite.spriteName = item.IconName;
        nodes["SPArrow"].Sprite.color = Global.Manager.UI.Util.ConvertColor(item.Iconarrowcolor);
        nodes["LBDesc"].Label.text = item.Description;

        // The price comes from BuffShop rather than the table row and is formatted with group
        // separators; for example, 12000 becomes 12,000 in an English culture.
        int price = Global.Manager.UI.Data.BuffShop[item.ID].GetPrice();
        nodes["LBSaleCost"].Label.text = price.ToString("n0");
        nodes["LBSoldOutCost"].Label.text = price.ToString("n0");
    }

    /// <summary>
    /// All four groups are hidden first so only one ends up visible. A positive cooldown shows the
    /// regen group, starts the timer, and returns before the click handlers are assigned.
    /// </summary>
    public void SetBtn()
    {
        nodes["GOOnSaleBtnGrp"].GameObject.SetActive(false);
        nodes["GORegenBtnGrp"].GameObject.SetActive(false);
        nodes["GOSoldOutBtnGrp"].GameObject.SetActive(false);
        nodes["GOADGrp"].GameObject.SetActive(false);

        BuffShop buffShop = Global.Manager.UI.Data.BuffShop[item.ID];
        if (buffShop.CoolTime() > 0)
        {
            isTimer = true;
            nodes["GORegenBtnGrp"].GameObject.SetActive(true);
            return;
        }

        if (item.BuyingCash == 2)
        {
            int price = Global.Manager.UI.Data.BuffShop[item.ID].GetPrice();
            // Diamond items show the sold-out group when the balance is below the price, otherwise
            // the on-sale group. Any other BuyingCash value shows the ad group.
            if (Global.Data.User.Assets[ASSET.DIAMOND].Value < (Core.BigInt.BigInteger)price)
            {
                nodes["GOSoldOutBtnGrp"].GameObject.SetActive(true);
            }
            else
            {
                nodes["GOOnSaleBtnGrp"].GameObject.SetActive(true);
            }

            SetEventIcon();
        }
        else
        {
            nodes["GOADGrp"].GameObject.SetActive(true);
            nodes["GOEventIcon"].GameObject.SetActive(false);
        }

        // Plain assignment replaces any earlier handler, so repeated SetBtn calls do not stack
        // clicks.
        UIEventListener.Get(nodes["GOADBuyBtn"].GameObject).onClick = BtnClick;
        UIEventListener.Get(nodes["GOOnSaleBtn"].GameObject).onClick = BtnClick;
    }

    private void SetEventIcon()
    {
        // The event icon is shown only when the event record for this item has a non-null
        // ByteBuffer.
        if(Global.Info.Events.GetEvent(SHOP_EVENT.GOODS, item.ID).ByteBuffer == null)
        {
            nodes["GOEventIcon"].GameObject.SetActive(false);
        }
        else
        {
            nodes["GOEventIcon"].GameObject.SetActive(true);
        }
    }

    private void ResetEventIcon()
    {
        if (eventEndTime == 0) return;
        System.DateTime endTime = Global.Utils.ToLocalTime(eventEndTime);
        System.DateTime nowTime = Global.Utils.ToLocalTime();

        // Once the current local time passes the end time, the icon is hidden and texts and price
        // are refreshed.
        if (System.DateTime.Compare(nowTime, endTime) > 0)
        {
            nodes["GOEventIcon"].GameObject.SetActive(false);
            SetInfo();
        }
    }

    private void RunTimer()
    {
        long timer = (long)Global.Manager.UI.Data.BuffShop[item.ID].BuffShopItem.CoolTime;

        // At zero or less, Init runs again, so the buttons are rebuilt for the item's current
        // state.
        if (timer <= 0)
        {
            Init(item);
        }

        string timerText = Global.Manager.UI.Util.ConvertSecToTimeString((long)Global.Manager.UI.Data.BuffShop[item.ID].BuffShopItem.CoolTime, 1);
        nodes["LBTimer"].Label.text = timerText;
    }

    private void ItemBuyCost()
    {
        Global.Manager.UI.Data.BuffShop.BuyGoodsByAsset(item.ID, Next);
        Global.Manager.UI.Panel.Control[UI_PANEL.GAMESPEED_SHOP_PANEL].EndPanel();
    }

    /// <summary>
    /// On success, this refreshes the view, updates the global speed-buff display and closes the
    /// panel. isJob is cleared either way, so the buttons work again after a failure.
    /// </summary>
    public void Next(bool isSuccess)
    {
        if (isSuccess == true)
        {
            SetData();
            Global.Manager.UI.Panel.UpdateGameSpdBuff();
            Global.Manager.UI.Panel.Control[UI_PANEL.GAMESPEED_SHOP_PANEL].EndPanel();
        }
        isJob = false;
    }


    private void BtnClick(GameObject go)
    {
        if (isJob == true) return;
        isJob = true;

        // Dispatch goes by the clicked object's name, which must match the node names wired in
        // SetBtn.
        switch (go.name)
        {
            case "GOOnSaleBtn":
                {
                    ItemBuyCost();
                }
                break;

            case "GOADBuyBtn":
                {
                    ItemBuyAD();
                }
                break;
        }

    }

    private void ItemBuyAD()
    {
        Global.Manager.UI.Data.BuffShop.BuyGoodByAD(item.ID, Next);
    }
}
