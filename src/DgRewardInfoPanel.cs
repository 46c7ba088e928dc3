/*
 * Shows the reward odds for one dungeon at a given level. Init expects data[0] to be the
 * CDungeonData and data[1] the level as an int. SetInfo fills two weapon-grade rewards and one
 * final box reward, and each percentage is the table's base rate plus its per-level increase.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Core.Utils;
using App.UI;
using App.Manager;
using Table;
using TBL.Data;
using Debug = Core.Utils.Debug;

public class DgRewardInfoPanel : TSBasePanel
{
    CDungeonData item;
    int level;

    Dictionary<string, UnityNode> nodes;

    /// <summary>
    /// Maps weapon grades 1 to 5 to an icon sprite and a UIText key. A grade outside 1 to 5 from
    /// RewardArmInfo throws on lookup.
    /// </summary>
    Dictionary<int, GradeInfo> gradeInfo = new Dictionary<int, GradeInfo> {
        { 1, new GradeInfo("weapon_grade_01", "UI_ArmGradeName_001_02") },
        { 2, new GradeInfo("weapon_grade_02", "UI_ArmGradeName_002_02") },
        { 3, new GradeInfo("weapon_grade_03", "UI_ArmGradeName_003_02") },
        { 4, new GradeInfo("weapon_grade_04", "UI_ArmGradeName_004_02") },
        { 5, new GradeInfo("weapon_grade_05", "UI_ArmGradeName_005_02") },
    };


    private class GradeInfo {
        public string armIcon;
        public string armname;

        public GradeInfo(string armIcon, string armname) {
            this.armIcon = armIcon;
            this.armname = armname;
        }
    }


    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if( nodes == null )
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            SetEvent();
        }

        item = (CDungeonData) data[0];
        level = (int)data[1];

        SetData();
    }

    void SetData()
    {
        SetIcon();
        SetInfo();
    }

    void SetIcon()
    {
        nodes["SPBossIcon"].Sprite.spriteName = item.DungeonThumbnail;
    }

    void SetInfo()
    {
		// RewardArmInfo(0) and (1) give the grades of the two weapon rewards. ArmRatio then uses
		// each grade, minus one, as an index into the ratio arrays.
		int grade = item.RewardArmInfo(0);
        nodes["SPRewardIcon_1"].Sprite.spriteName = gradeInfo[grade].armIcon;
        nodes["LBRewardDesc_1"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText[gradeInfo[grade].armname].Text + "\n" + ArmRatio(grade) + " %";

		grade = item.RewardArmInfo(1);
        nodes["SPRewardIcon_2"].Sprite.spriteName = gradeInfo[grade].armIcon;
        nodes["LBRewardDesc_2"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText[gradeInfo[grade].armname].Text + "\n" + ArmRatio(grade) + " %";

        int grade2 = item.RewardBoxInfo;
        // RewardBoxInfo is 1-based, so it is reduced by one to pick the box id from
        // FinalRewardBoxID.
        int id = item.FinalRewardBoxID(grade2 - 1);
        nodes["SPRewardIcon_3"].Sprite.spriteName = Singleton<Manager>.Inst.GenData.ArmsBoxDesc[id].SmallIconSprite;
        nodes["LBRewardDesc_3"].Label.text = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[id].Name + "\n" + BoxRatio(grade2) + " %";
    }

    /// <summary>
    /// Rates are stored in hundredths of a percent. Whole results print without decimals, 1200 →
    /// "12". Otherwise two decimals are tried and reduced to one when the last digit is 0: 1250 →
    /// "12.50" → "12.5", while 1234 → "12.34".
    /// </summary>
    string parcent(int rate)
    {
        float parsent = rate / 100.0f;
        string result = string.Empty;

        if (parsent == (int)parsent) {
            result = parsent.ToString();
        }
        else
        {
            result = parsent.ToString("N2");
            if (result[result.Length - 1].Equals('0')) {
                result = parsent.ToString("N1");
            }
        }
        return result;
    }

    string ArmRatio(int grade)
    {
        int ratio = item.RewardArmRatio(grade - 1);
        // The increase applies from the second level: with ratio 1000, inc 50 and level 3, the
        // total is 1000 + 100 = 1100, shown as "11".
        int inc = item.RewardArmRatioInc(grade - 1) * (level - 1);

        return parcent(ratio + inc);
    }

    string BoxRatio(int grade)
    {
        int ratio = item.FinalRewardRatio(grade - 1);
        int inc = item.FinalRewardRatioInc(grade - 1) * (level - 1);

        return parcent(ratio + inc);
    }

    void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;	
    }
}
