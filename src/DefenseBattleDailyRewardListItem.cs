/*
 * Fills one row of the daily reward list for one day of the week, using a MineRewardInfo entry
 * whose index also serves as the DayOfWeek value (0 Sunday through 6 Saturday). SetData picks
 * which of two visual sets to show and labels the row. When the entry names reward characters, it
 * also assigns their icons. GetDayOfWeekString supplies the localized day names.
 */
using UnityEngine;
using System;
using static Global;
using Core;
using Core.Utils;
using TBL;


public class DefenseBattleDailyRewardListItem : MonoBehaviour
{
    [SerializeField] private GameObject todaySet = null;
    [SerializeField] private GameObject normalSet = null;
    [SerializeField] private GameObject charDropSet = null;   
    [SerializeField] private GameObject allDropSet = null;
    [SerializeField] private UILabel labelToday = null;
    [SerializeField] private UILabel labelNormal = null;
    [SerializeField] private UISprite[] iconRewardChars = null;

    #region Set Data
    
    /// <summary>
    /// The caller passes today's day as dow, and the row gets the today look only when tableIdx
    /// equals it, e.g. tableIdx 3 with Wednesday.
    /// </summary>
    public void SetData(int tableIdx, DayOfWeek dow)
    {
        var tbl = Singleton<Table.Manager>.Inst.Reader.MineRewardInfo[tableIdx];

        // Counts nonzero character ids. An entry with none, or only zeros, is treated as dropping
        // everything and shows allDropSet instead of charDropSet.
        var rewardCharCount = 0;
        for (var i = 0; i < tbl.RewardCharLength; i++)
        {
            if (tbl.RewardChar(i) != 0)
                rewardCharCount++;
        }

        allDropSet.SetActive(rewardCharCount <= 0);
        // Reads allDropSet's own active state, so it must come after the line above to stay its
        // exact opposite.
        charDropSet.SetActive(!allDropSet.activeSelf);

        todaySet.SetActive(tableIdx == (int)dow);
        normalSet.SetActive(tableIdx != (int)dow);

        labelToday.text = GetDayOfWeekString(dow);
        labelNormal.text = GetDayOfWeekString((DayOfWeek)tableIdx);

        if (!allDropSet.activeSelf){
        var count = 0;
        // Icons are filled by position: the n-th sprite gets the character at index n of the
        // entry, zero ids included.
        Array.ForEach(iconRewardChars, i =>
        {
            var _char = tbl.RewardChar(count);
            i.spriteName = Manager.UI.Util.GetCharcterIcon(_char,false);
            count++;
        });
        }                
    }

    /// <summary>
    /// Maps Sunday through Saturday to consecutive text keys; any other value yields an empty
    /// string.
    /// </summary>
    private string GetDayOfWeekString(DayOfWeek dow)
    {

        switch (dow)
        {
            case DayOfWeek.Sunday:
                return Manager.UI.Util.UIText("UI_DefMod_032");
            case DayOfWeek.Monday:
                return Manager.UI.Util.UIText("UI_DefMod_033");
            case DayOfWeek.Tuesday:
                return Manager.UI.Util.UIText("UI_DefMod_034");
            case DayOfWeek.Wednesday:
                return Manager.UI.Util.UIText("UI_DefMod_035");
            case DayOfWeek.Thursday:
                return Manager.UI.Util.UIText("UI_DefMod_036");
            case DayOfWeek.Friday:
                return Manager.UI.Util.UIText("UI_DefMod_037");
            case DayOfWeek.Saturday:
                return Manager.UI.Util.UIText("UI_DefMod_038");
            default:
                return string.Empty;
        }
    }

    #endregion
}
