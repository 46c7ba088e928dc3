/*
 * Shows the contents of one arms box as a popup. Init reads a box id and a collect count from the
 * panel data and looks the box up in the generated table data. It then fills the title, the box
 * icon and up to six reward slots. The node map and the button handlers are set up only on the
 * first Init, so a reused panel keeps them.
 */
using App.UI;
using System.Collections.Generic;
using UnityEngine;
using App.Enum;
using TBL.Data;

public class CollectTypeEventInfoPanel : TSBasePanel
{
    public UILabel titleLB;
    private Dictionary<string, UnityNode> nodes;
    private int boxId;
    private int collectCount;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // The node map is built once per panel instance and later Init calls reuse it. The click
        // handlers are bound only at that same moment.
        if (this.nodes == null)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(this.transform);
            this.SetClickEvent();
        }

        this.boxId = 0;
        if (data.Length > 0)
        {
            this.boxId = (int)data[0];
        }

        this.collectCount = 0;
        if (data.Length > 1)
        {
            this.collectCount = (int)data[1];
        }

        // A missing or non-positive box id closes the panel before any table lookup is tried.
        if (this.boxId <= 0)
        {
            this.EndPanel();
            return;
        }

        this.SetData();
    }

    private void SetData()
    {
        CArmsBoxDesc boxDesc = Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[this.boxId];
        if (this.titleLB != null)
        {
            // A count of zero picks the first-reward title. Any other count, including a negative
            // one, picks the repeat title.
            this.titleLB.text = (this.collectCount == 0) ? Global.Manager.UI.Util.UIText("UI_APB_REWARD_1") : Global.Manager.UI.Util.UIText("UI_APB_REWARD_REPEAT");
        }
        this.nodes["SPBoxIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(boxDesc.ItemAtlas);
        this.nodes["SPBoxIcon"].Sprite.spriteName = boxDesc.IconSprite;
        this.SetRewardList(boxDesc);
        this.nodes["LBPartyBonusInfo"].Label.text = string.Empty;
    }

    private void SetRewardList(CArmsBoxDesc desc)
    {
        // Slots are children of GOInBoxInfo named "1" to "6". If ItemDesc1Length is 4, indexes 4
        // and 5 (slots "5" and "6") get empty strings and are hidden.
        for (int i = 0; i < 6; i++)
        {
            string key = (i + 1).ToString();
            GameObject slotObject = this.nodes["GOInBoxInfo"].GameObject.transform.Find(key).gameObject;

            if (desc.ItemDesc1Length <= i)
            {
                this.SetRewardItem(slotObject, string.Empty, string.Empty, string.Empty);
            }
            else
            {
                this.SetRewardItem(slotObject, desc.ItemAtlas, desc.ItemIcon(i), desc.ItemDesc1(i));
            }
        }
    }

    private void SetRewardItem(GameObject go, string atlas, string iconName, string rewardTxt)
    {
        UISprite rewardIcon = go.transform.Find("Icon").GetComponent<UISprite>();
        UILabel rewardLabel = go.transform.Find("Label").GetComponent<UILabel>();
        UISprite boxIcon = go.transform.Find("BoxIcon").GetComponent<UISprite>();
        // Only the reward text decides whether the slot is hidden, whatever atlas or icon was
        // passed. BoxIcon stays hidden in both branches.
        if (rewardTxt == string.Empty)
        {
            rewardIcon.gameObject.SetActive(false);
            rewardLabel.gameObject.SetActive(false);
            boxIcon.gameObject.SetActive(false);
            return;
        }
        rewardIcon.gameObject.SetActive(true);
        rewardLabel.gameObject.SetActive(true);
        boxIcon.gameObject.SetActive(false);
        rewardIcon.atlas = Global.Manager.UI.Data.AtlasPool.Get(atlas);
        rewardIcon.spriteName = iconName;
        rewardLabel.text = rewardTxt;
    }

    private void SetClickEvent()
    {
        // Clearing onClick first leaves this panel's close handler as the only delegate on each of
        // the two buttons, and both buttons end the panel.
        this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(this.OnClickCloseBtn));
        this.nodes["GOBottomBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(this.nodes["GOBottomBtnGrp"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(this.OnClickCloseBtn));
    }

    private void OnClickCloseBtn()
    {
        this.EndPanel();
    }
}
