/*
 * Shows the result of a planet warp. Init takes a reward list and an optional karma amount.
 * Rewards with the same display name are merged into one count, and all rewards are written as
 * lines into a single label, while the karma value and fixed texts go into labelList. Button
 * handlers are registered once per component through the isInit flag, but reward and karma data
 * are rebuilt on every Init. GetRewardKey uses the shared StringBuilder while building each key,
 * and SetRewardList then reuses it for the final text, so it is cleared between the two passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

using static Global;
using App.Enum;
using App.Net;
using Core;
using Core.BigInt;

public class PlanetWarpResultPanel : TSBasePanel
{
    [Header("List of text in panel")]
    [SerializeField] private UILabel[] labelList;
    [SerializeField] private UIButton buttonClose;
    [SerializeField] private UIButton buttonConfirm;
    [SerializeField] private UILabel rewardText;

    /// <summary>
    /// Stays 0 until the first Init registers the button events, then becomes 1, so later Init
    /// calls on the same reused panel skip SetEvent.
    /// </summary>
    private int isInit;
    private int originLength;

    /// <summary>
    /// Scratch buffer shared by GetRewardKey and SetRewardList; each clears it by setting Length to
    /// 0 before writing.
    /// </summary>
    private StringBuilder sb = new StringBuilder();

    List<GameObject> itemList = new List<GameObject>();

    /// <summary>
    /// Maps each display name to its summed count; SetRewardList clears and rebuilds it on every
    /// Init that passes a reward list.
    /// </summary>
    private Dictionary<string, int> rewardList = new Dictionary<string, int>();

    /// <summary>
    /// Karma shown in labelList[2]; it is replaced only when Init gets a second argument, otherwise
    /// the value from an earlier Init stays.
    /// </summary>
    private BigInteger rewardKarma = new BigInteger();

    public override void Init(UI_PANEL panel, params object[] arguments)
    {
        base.Init(panel, arguments);
        if (isInit.Equals(0))
        {
            SetEvent();
            isInit = 1;
        }

        if (arguments != null)
        {
            if (arguments.Length > 0)
            {
                // The first argument must be a RewardList; any other type makes this cast throw.
                SetRewardList((RewardList)arguments[0]);
            }

            if (arguments.Length > 1)
            {
                // Convert.ToInt64 bounds the karma to the long range before it becomes a
                // BigInteger.
                rewardKarma = new BigInteger(Convert.ToInt64(arguments[1]));
            }
        }

        // Runs even with no arguments, so labels and karma are refreshed while the reward text
        // keeps whatever an earlier Init wrote.
        SetData();
    }

    public override void EndPanel()
    {
        base.EndPanel();
    }

    private void SetData()
    {
        SetLabel();
        SetKarma();
    }

    private void SetLabel()
    {
        // labelList needs at least five entries; index 2 is left for SetKarma.
        labelList[0].text = Manager.UI.Util.UIText("UI_Warp_Result_00");
        labelList[1].text = Manager.UI.Util.UIText("UI_Warp_05");

        labelList[3].text = Manager.UI.Util.UIText("UI_Warp_Result_02");
        labelList[4].text = Manager.UI.Util.UIText("UI_ETC_011");
    }

    private void SetKarma()
    {
        labelList[2].text = rewardKarma.ToDisplay(false);
    }

    private void SetRewardList(RewardList list)
    {
        rewardList.Clear();

        // Rewards that resolve to the same display text merge: two GOLD items of 100 and 50 both
        // map to the UI_ETC_043 text and become one entry of 150. Weapons with the same grade and
        // name merge the same way.
        for (int i = 0, max = list.Count; i < max; i++)
        {
            string key = GetRewardKey(list[i]);
            if (rewardList.ContainsKey(key))
            {
                int count = rewardList[key];
                count += list[i].count;
                rewardList[key] = count;
            }
            else
            {
                rewardList.Add(key, list[i].count);
            }
        }

        // The buffer must be cleared here because GetRewardKey left its own text, such as a weapon
        // name, in it during the loop above.
        sb.Length = 0;

        // Lines follow the dictionary's enumeration order, and each line ends in a newline,
        // including the last one.
        for (int i = 0; i < rewardList.Count; i++)
        {
            sb.Append(SetReward(rewardList.ElementAt(i).Key, rewardList.ElementAt(i).Value));
            sb.Append("\n");
        }

        rewardText.text = sb.ToString();
    }

    private string SetReward(string Key, int Value)
    {
        // The n0 format adds group separators and no decimals, so a key Gold with 1500 gives "Gold
        // x 1,500" under a culture that uses commas.
        return string.Format("{0} x {1}", Key, Value.ToString("n0"));
    }

    private string GetRewardKey(RewardItem reward, int pet_idx = 0)
    {
        // Clearing first gives the weapon case an empty buffer; every other case returns without
        // touching it.
        sb.Length = 0;

        switch ((REWARD_TYPE)reward.type)
        {
            // 강화석
            case REWARD_TYPE.STONE:
                return Manager.UI.Util.UIText("UI_ETC_056");

            // 젬
            case REWARD_TYPE.DIAMOND:
                return Manager.UI.Util.UIText("UI_ETC_057");

            // 골드
            case REWARD_TYPE.GOLD:
                return Manager.UI.Util.UIText("UI_ETC_043");

            // PVP
            case REWARD_TYPE.PVP_TICKET:
                return Manager.UI.Util.UIText("UI_ETC_182");

            case REWARD_TYPE.PVP_COIN:
                return Manager.UI.Util.UIText("UI_ETC_181");

            // 던전 티켓
            case REWARD_TYPE.DUNGEON_TICKET:
                return Manager.UI.Util.UIText("UI_ETC_078");

            // 레이드 포인트
            case REWARD_TYPE.RAID_POINT:
                return Manager.UI.Util.UIText("UI_ETC_222");

            // 무기
            case REWARD_TYPE.ARMS:
                // Refreash is called with the reward's value as index before that same index is
                // read from items; the resulting entry supplies both the grade and the base index
                // used below.
                Manager.UI.Data.Weapon.Refreash((int)reward.value);
                App.UI.WeaponItem data = Manager.UI.Data.Weapon.items[(int)reward.value];

                string key = string.Empty;
                // Grades 2 through 7 prefix an NGUI color tag, grade 1 gets none, and the key
                // picks the grade's localized name from the UIText table.
                switch (data.GetGrade())
                {
                    case 1:
                        key = "UI_ArmGradeName_001";
                        break;
                    case 2:
                        sb.Append("[00FF0CFF]");
                        key = "UI_ArmGradeName_002";
                        break;
                    case 3:
                        sb.Append("[00DFFFFF]");
                        key = "UI_ArmGradeName_003";
                        break;
                    case 4:
                        sb.Append("[FF7FF6FF]");
                        key = "UI_ArmGradeName_004";
                        break;
                    case 5:
                        sb.Append("[FF361FFF]");
                        key = "UI_ArmGradeName_005";
                        break;
                    case 6:
                        sb.Append("[FFA96AFF]");
                        key = "UI_ArmGradeName_006";
                        break;
                    case 7:
                        sb.Append("[FFE400FF]");
                        key = "UI_ArmGradeName_007";
                        break;
                }

                // For grade 3 the result is the color tag, the grade name in square brackets, the
                // weapon name from the Arms table, and then [-], which closes the NGUI color.
                sb.Append("[");
                sb.Append(Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText[key].Text);
                sb.Append("]");
                sb.Append(Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[data.Base.Idx].Name);
                sb.Append("[-]");

                return sb.ToString();

            // 코스튬
            case REWARD_TYPE.COSTUME:
                // Costume, arms box and pet names come from data tables rather than from UIText.
                return Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume[(int)reward.value].Name;

            // 굿나잇 티켓
            case REWARD_TYPE.GOODNIGHT_TICKET:
                return Manager.UI.Util.UIText("UI_ETC_234");

            // 무기교환권
            case REWARD_TYPE.WEAPON_TRANS_TICKET:
                return Manager.UI.Util.UIText("UI_ETC_236");

            case REWARD_TYPE.FUEL:
                return Manager.UI.Util.UIText("Fuel");
            case REWARD_TYPE.PET_FOOD_COMMON:
                return Manager.UI.Util.UIText("Pet_Food");
            case REWARD_TYPE.CHANGE_DRUG:
                return Manager.UI.Util.UIText("Change_Drug_Name");

            case REWARD_TYPE.PET_EGG:
                return Manager.UI.Util.UIText("Pet_Egg_Bronze");
            case REWARD_TYPE.PET_EGG_SILVER:
                return Manager.UI.Util.UIText("Pet_Egg_Silver");
            case REWARD_TYPE.PET_EGG_GOLD:
                return Manager.UI.Util.UIText("Pet_Egg_Gold");
            // 펫
            case REWARD_TYPE.PET:
                // The pet name is read at pet_idx, which is 0 when the caller passes none.
                return Core.Utils.Singleton<Table.Manager>.Inst.Reader.Pets[pet_idx].Name;

            case REWARD_TYPE.PET_EGG_POTION:
                return Manager.UI.Util.UIText("UI_Egg_Potion_Name");
            // 무기 상자
            case REWARD_TYPE.ARMS_BOX:
                return Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[(int)reward.value].Name;
            // 환생 포인트 x10 버프 아이템
            case REWARD_TYPE.REBORN_KARMA_X10_BUFF_ITEM:
                return Manager.UI.Util.UIText("UI_Event_43");
            case REWARD_TYPE.MAGIC_STONE:
                return Manager.UI.Util.UIText("MagicStone_Name");
            case REWARD_TYPE.HOLY_STONE:
                return Manager.UI.Util.UIText("HolyStone_Name_01");
            // Every unlisted type returns this same text, so all of them merge into one line.
            default:
                return "Error";
        }
    }

    // setup delegation event elements to buttons in panel
    private void SetEvent()
    {
        // Clearing before Add keeps a single handler per button even if SetEvent runs again.
        buttonConfirm.onClick.Clear();
        EventDelegate.Add(buttonConfirm.onClick, () =>
        {
            OnClickedConfirm();
        });

        buttonClose.onClick.Clear();
        EventDelegate.Add(buttonClose.onClick, () =>
        {
            OnClickedClose();
        });
    }

    /// <summary>
    /// Close and Confirm both only end the panel.
    /// </summary>
    private void OnClickedClose()
    {
        EndPanel();
    }

    private void OnClickedConfirm()
    {
        EndPanel();
    }
}
