/*
 * Fills four reward slots of a dungeon reward popup from a CDungeonData row and a level passed to
 * Init. SetData picks the last four grade points of the row. SetRewardInfo maps each point's arm
 * grade to an icon and a UI text key through gradeInfo. ArmRatio adds a per-level increment to the
 * base ratio, and parcent formats the sum as a percentage. Init must receive the row and the level
 * before any slot is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class DgGoldRewardInfoPanel : TSBasePanel {

	// ----------------------------------------------------------
	// #신 구 골드던전 보상 패널 UI
    [SerializeField]
    UIButton buttonClose;

    [SerializeField]
    RewardInfo[] rewards;

    /// <summary>
    /// Row given as data[0]; every slot reads its grade and ratios from it.
    /// </summary>
    TBL.Data.CDungeonData item;
    private int level;
    /// <summary>
    /// Stays 0 until the first Init registers the close handler, then becomes 1, so later Inits
    /// skip SetEvents.
    /// </summary>
    int isInit;
    /// <summary>
    /// Maps a grade number to a sprite and a UIText key; 15 and 17 reuse the icons of 5 and 7 with
    /// their own text keys. A grade missing from this map makes the indexer in SetRewardInfo throw
    /// KeyNotFoundException.
    /// </summary>
    Dictionary<int, GradeInfo> gradeInfo = new Dictionary<int, GradeInfo>()
    {
        {1, new GradeInfo("weapon_grade_01", "UI_ArmGradeName_001_02")},
        {2, new GradeInfo("weapon_grade_02", "UI_ArmGradeName_002_02")},
        {3, new GradeInfo("weapon_grade_03", "UI_ArmGradeName_003_02")},
        {4, new GradeInfo("weapon_grade_04", "UI_ArmGradeName_004_02" )},
        {5, new GradeInfo("weapon_grade_05", "UI_ArmGradeName_005_02" )},
        {15, new GradeInfo("weapon_grade_05", "UI_ArmGradeName_015_02" )},
        {6, new GradeInfo("weapon_grade_06", "UI_ArmGradeName_006_02" )},
        {7, new GradeInfo("weapon_grade_07", "UI_ArmGradeName_007_02" )},
        {17, new GradeInfo("weapon_grade_07", "UI_ArmGradeName_017_02" )},
    };


    [Serializable]
    public class RewardInfo {
        [SerializeField]
        GameObject container;
        [SerializeField]
        UISprite icon;
        [SerializeField]
        UILabel label;

        public void SetVisible(bool b) {
            container.SetActive(b);
        }

        public void SetInfo(string sp, string txt) {
            icon.spriteName = sp;
            label.text = txt;
        }
    }

    class GradeInfo {
        public string armIcon;
        public string armname;

        public GradeInfo(string armIcon, string armname) {
            this.armIcon = armIcon;
            this.armname = armname;
        }
    }

    /// <summary>
    /// init
    /// </summary>
    public override void Init(App.Enum.UI_PANEL panel, params object[] data) {
        base.Init(panel, data);

        if (isInit.Equals(0)) {
            isInit = 1;
            SetEvents();
        }
        // The casts expect data[0] to be a CDungeonData and data[1] a boxed int; any other type
        // throws InvalidCastException.
        item = (TBL.Data.CDungeonData)data[0];
        level = (int)data[1];
        SetData();
    }

    void SetData() {
        // Slots 0 to 3 take the last four points, so a length of 6 reads points 2, 3, 4 and 5. A
        // length under 4 gives a negative point.
        int maxRatingPoint = item.RewardArmGradeLength;
        SetRewardInfo(0, maxRatingPoint - 4);
        SetRewardInfo(1, maxRatingPoint - 3);
        SetRewardInfo(2, maxRatingPoint - 2);
        SetRewardInfo(3, maxRatingPoint - 1);
    }

    void SetRewardInfo(int slotIndex, int pt) {
        int armGrade = item.RewardArmGrade(pt);
        GradeInfo data = gradeInfo[armGrade];
        // The text is built from the grade's UIText entry, then ArmRatio's string, then " %".
        string txt = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Add(StringBuilderManager.AddLine(StringBuilderManager.Str(Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText[data.armname].Text)), ArmRatio(pt)), " %"));
        rewards[slotIndex].SetInfo(gradeInfo[armGrade].armIcon, txt);
    }


    /// <summary>
    /// rate is divided by 100: 200 gives "2"; 150 gives "1.50" from N2, which ends in 0 and is
    /// redone with N1 as "1.5"; 125 stays "1.25".
    /// </summary>
    string parcent(int rate) {
        float percent = rate / 100f;
        string percentstr = string.Empty;
        if (percent == (int)percent) {
            percentstr = percent.ToString();
        }
        else {
            percentstr = percent.ToString("N2");
            if (percentstr[percentstr.Length - 1].Equals('0')) {
                percentstr = percent.ToString("N1");
            }

        }
        return percentstr;
    }

    string ArmRatio(int pt) {
        int ratio = item.RewardArmRatio(pt);
        // The increment applies once per level above 1: ratio 150, increment 25 and level 3 give
        // 150 + 50 = 200, shown as "2".
        int addRate = item.RewardArmRatioInc(pt) * (level - 1);
        return parcent(ratio + addRate);
    }

    void SetEvents() {
        EventDelegate.Add(buttonClose.onClick, OnClickButtonClose);
    }

    void OnClickButtonClose() {
        EndPanel();
    }
}
