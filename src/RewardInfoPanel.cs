/*
 * Lists the rewards just received, one formatted line per reward item. Init expects data[0] to be
 * the int box category and data[1] a List<RewardList>. When the event panel is active, Init also
 * reads an extra karma amount from it. SetTitle picks the heading texts from the category.
 * SetRewardInfo joins the entries built by BoradcostInfo into one label, then places that text in
 * a short static label or a scrolling label, depending on its height compared with the scroll
 * view.
 */
using System.Collections.Generic;
using System.Text;
using App.Enum;
using App.Net;
using Core.BigInt;
using Core.Utils;
using static Global;
using TBL.Data;
using UnityEngine;
using Table;

public class RewardInfoPanel : TSBasePanel
{
    Dictionary<string, App.UI.UnityNode> nodes;
    InBoxAccept.Ack rewardInfo;
    List<RewardList> rewardList;
    /// <summary>
    /// Extra karma shown on its own line. It stays zero unless the event panel is active and
    /// returns a non-empty value.
    /// </summary>
    BigInteger rewardkarma;
    int boxCategory;
    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            SetEvent();
        }
        // Unboxing requires the boxed value to be exactly an int, and the list cast requires a
        // List<RewardList>. Otherwise InvalidCastException is thrown.
        boxCategory = (int)data[0];
        rewardList = (List<RewardList>)data[1];

        rewardkarma = new BigInteger(0);
        
        // NONE comes back when the event panel is not active, and the karma then stays zero.
        UI_PANEL returnUserPanel = Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.EVENT_PANEL);

        if (returnUserPanel != UI_PANEL.NONE)
        {
            string tempStr = Global.Manager.UI.Panel.GetPanel(UI_PANEL.EVENT_PANEL).GetComponent<EventPanel>().GetReturnUserRewardKarmaValue();

            if (!string.IsNullOrEmpty(tempStr))
                rewardkarma = new BigInteger((BigInteger)tempStr);
        }

        SetData();
    }
    public override void OpenAniEndEvent()
    {
        base.OpenAniEndEvent();
        // Resets the scroll view once the open animation has finished, in addition to the reset
        // done in SetRewardInfo.
        nodes["GOScrollView"].GameObject.GetComponent<UIScrollView>().ResetPosition();
    }
    void SetData()
    {
        SetTitle();
        SetRewardInfo();
    }
    void SetTitle()
    {
        if (boxCategory == 7)
        {
            nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_191");
            nodes["LBDesc"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_192");
        }
        // Category -1 gets its own title. Every other value takes the else branch, with the
        // UI_ETC_010 title and an empty description.
        if (boxCategory == -1)
        {
            nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_263");
            nodes["LBDesc"].Label.text = string.Empty;
        }
        else
        {
            nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_010");
            nodes["LBDesc"].Label.text = string.Empty;
        }
    }
    void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
    }
    void SetRewardInfo()
    {
        StringBuilder builder = "".Str();
        // Items are joined with line breaks. Inside a RewardList, every item except the last is
        // followed by one, and after the last item the else branch adds another. For example,
        // lists holding items a, b and then c produce "a\nb\nc\n".
        for (int j = 0; j < rewardList.Count; j++)
        {
            var reward = rewardList[j];
            for (int i = 0, LEN = reward.Count; i < LEN; ++i) {
            builder.Add(BoradcostInfo(reward[i]));
            if (i != LEN - 1)
            {
                builder.AddLine();
            }
            else if(j != rewardList.Count)
                {
                    builder.AddLine();
                }
            }
        }
        //복귀자보고 있을때만 나오도록..
        if (rewardkarma > 0)
            builder.Add(Global.Manager.UI.Util.UIText("UI_ETC_015")).Add(" x").Add(rewardkarma.ToDisplay(false));

        string labelStr = builder.GetStr();
        nodes["LBReward"].Label.text = labelStr;
        // The label is moved back to the origin before its size is read.
        nodes["LBReward"].GameObject.transform.localPosition = Vector3.zero;
        float panelHeight = nodes["GOScrollView"].GameObject.GetComponent<UIPanel>().GetViewSize().y;
        float lbHeight = nodes["LBReward"].Label.localSize.y;
        nodes["GOScrollView"].GameObject.SetActive(true);
        nodes["GOScrollView"].GameObject.GetComponent<UIScrollView>().ResetPosition();
        // Text shorter than the view height goes to LBRewardShort, and the scroll view is hidden.
        // Otherwise the scrolling label gets a BoxCollider the size of the label, centred half its
        // height below the pivot. For example, a label 300 high gets a collider 300 high centred
        // at y = -150.
        if (lbHeight < panelHeight)
        {
            nodes["GOScrollView"].GameObject.SetActive(false);
            nodes["LBRewardShort"].GameObject.SetActive(true);
            nodes["LBRewardShort"].Label.text = labelStr;
        }
        else
        {
            nodes["LBRewardShort"].GameObject.SetActive(false);
            float lbWidth = nodes["LBReward"].Label.localSize.x;
            nodes["LBReward"].GameObject.GetComponent<BoxCollider>().size = new Vector3(lbWidth, lbHeight, 0);
            float centerY = lbHeight / 2 * -1;
            nodes["LBReward"].GameObject.GetComponent<BoxCollider>().center = new Vector3(0, centerY, 0);
        }
       
    }
    string BoradcostInfo(RewardItem reward)
    {
        // Each entry starts with the NGUI "[-]" tag, which ends any colour left open by earlier
        // text.
        StringBuilder builder = "[-]".Str();

        // Currency-like types use the shared reward name helper. Arms boxes, arms and costumes
        // read their names from their tables. Any other type adds no name, only the count suffix.
        switch ((REWARD_TYPE)reward.type)
        {
            case REWARD_TYPE.STONE:
            case REWARD_TYPE.DIAMOND:
            case REWARD_TYPE.GOLD:
            case REWARD_TYPE.DUNGEON_TICKET:
            case REWARD_TYPE.PVP_TICKET:
            case REWARD_TYPE.PVP_COIN:
            case REWARD_TYPE.SHOP_BUFF:
            case REWARD_TYPE.RAID_POINT:
            case REWARD_TYPE.GOODNIGHT_TICKET:
            case REWARD_TYPE.WEAPON_TRANS_TICKET:
            case REWARD_TYPE.REBORN_TICKET:

            case REWARD_TYPE.FUEL:
            case REWARD_TYPE.PET_FOOD_COMMON:
            case REWARD_TYPE.CHANGE_DRUG:
            case REWARD_TYPE.PET_EGG:
            case REWARD_TYPE.PET_EGG_POTION:

            case REWARD_TYPE.REBORN_KARMA_X10_BUFF_ITEM:
            case REWARD_TYPE.MAGIC_STONE:
            case REWARD_TYPE.HOLY_STONE:

            case REWARD_TYPE.MINE_TICKET:
            case REWARD_TYPE.MINE_REVIVAL:
            case REWARD_TYPE.DRAGON_FOOD:
            case REWARD_TYPE.TIME_STONE:
            case REWARD_TYPE.GIFT_POINT:
            case REWARD_TYPE.WEAPON_TRANS_CHANCE_TICKET:
            case REWARD_TYPE.DUNGEON_GOLD_KEY:
            case REWARD_TYPE.PET_EGG_SILVER:
            case REWARD_TYPE.PET_EGG_GOLD:
            case REWARD_TYPE.RETURN_USER_KARMA:
                builder.Add(Global.Manager.UI.Util.GetRewardItemNameText(reward, 0));
                break;
            case REWARD_TYPE.ARMS_BOX:
                builder.Add(Table.Manager.Inst.GenData.ArmsBoxDesc[reward.value].Name);
                break;
            case REWARD_TYPE.ARMS:
                // The UI weapon data for this id is refreshed before it is read. Grades 2 to 7
                // then get a colour tag, and every grade gets its name in square brackets before
                // the weapon name.
                Global.Manager.UI.Data.Weapon.Refreash(reward.value);
                var item = Global.Manager.UI.Data.Weapon.items[reward.value];
                string gradeStr = string.Empty;
                switch (item.GetGrade())
                {
                    case 1:
                        gradeStr = "UI_ArmGradeName_001";
                        break;
                    case 2:
                        builder.Add("[00FF0CFF]");
                        gradeStr = "UI_ArmGradeName_002";
                        break;
                    case 3:
                        builder.Add("[00DFFFFF]");
                        gradeStr = "UI_ArmGradeName_003";
                        break;
                    case 4:
                        builder.Add("[FF7FF6FF]");
                        gradeStr = "UI_ArmGradeName_004";
                        break;
                    case 5:
                        builder.Add("[FF361FFF]");
                        gradeStr = "UI_ArmGradeName_005";
                        break;
                    case 6:
                        builder.Add("[FFA96AFF]");
                        gradeStr = "UI_ArmGradeName_006";
                        break;
                    case 7:
                        builder.Add("[FFE400FF]");
                        gradeStr = "UI_ArmGradeName_007";
                        break;
                }
                var level = string.Format("[{0}]", Table.Manager.Inst.Reader.UIText[gradeStr].Text);
                builder.Add(level).Add(Table.Manager.Inst.Reader.Arms[item.Base.Idx].Name);
                break;
            case REWARD_TYPE.COSTUME:


                builder.Add(Table.Manager.Inst.Reader.Costume[reward.value].Name);
                break;
        }
        // Every type except CHALLENGE_POINT gets an " x" count suffix. For example, a count of 5
        // ends the line with " x5".
        if (reward.type != (int)REWARD_TYPE.CHALLENGE_POINT)
        {
            builder.Add(" x").Add(reward.count.ToString());
        }
        return builder.GetStr();
    }
}
