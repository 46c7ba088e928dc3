/*
 * Rebuilds a weapon's stat rows in itemGrid on every SetInfo call. Pooled rows from the previous
 * call are returned first; then header, stat and placeholder rows are spawned in display order,
 * and the grid is repositioned. Ordinary weapons get an equip section and a have section. Grade 6
 * weapons get one have section, followed by a second section for the stats split out by
 * SeparateHolyStat. When isResult is false, a locked new-reforge row is placed in the section
 * chosen by the reforge panel's first passive entry.
 */
using Core;
using Core.BigInt;
using Core.Utils;
using App;
using App.UI;
using static App.UI.Data;
using static Global;
using System;
using System.Collections.Generic;
using TBL;
using TBL.Data;
using Table;
using UnityEngine;
using Data = TBL.Data;
using DG.Tweening;

public class WeaponReforgePanelWeaponStatList : MonoBehaviour {
    [SerializeField]
    private UIGrid itemGrid;

    private List<WeaponStatsListItem> weaponStatsListItems = new List<WeaponStatsListItem>();

    /// <summary>
    /// Kept so that SetStatList can evaluate each stat for this weapon.
    /// </summary>
    private int weaponIndex;

    public void SetInfo(int weaponIndex, bool isResult = false) {
        this.weaponIndex = weaponIndex;
        bool isHoly = false;

        if (Singleton<Table.Manager>.Inst.Reader.Arms[weaponIndex].Grade == 6) {
            isHoly = true;
        }

        int weaponLevel = Global.Manager.UI.Data.Weapon.items[weaponIndex].Base.Level;
        int weaponGrade = Global.Manager.UI.Data.Weapon.items[weaponIndex].Base.Grade;
        int reforgeCount = Global.Manager.UI.Data.Weapon.items[weaponIndex].Base.ReforgeCount;

        // 이미 있는것, 지우고
        weaponStatsListItems.ForEach(statsItem => {
            SimplePool.Despawn(statsItem.gameObject);
        });

        weaponStatsListItems.Clear();

        // Fallback used when the reforge panel is not enabled; in that case, whether a locked row
        // appears depends on this default object's EquipPossess.
        CArmsPassive passive = new CArmsPassive();
        GameObject go = Global.Manager.UI.Panel.GetPanelEnabled(App.Enum.UI_PANEL.WEAPON_REFORGE_PANEL);

        if (null != go) {
            List<CArmsPassive> reforgeList = go.GetComponent<WeaponReforgePanel>().ReforgeList;
            // Only the first entry of the panel's ReforgeList is read, so the list must hold at
            // least one entry whenever the panel is enabled.
            passive = reforgeList[0];
        }

        if (!isHoly) {
            // 장착 효과 스탯.
            SetCategoryTitle("UI_Arm_03");  // 장착 효과

            // EquipPossess 1 puts the locked row just under the equip header, and 2 puts it under
            // the have header. Any other value adds no locked row, and isResult suppresses both
            // cases.
            if (!isResult && passive.EquipPossess == 1) {
                SetNewReforgeStats();
            }

            StatsList equipStats = Global.Manager.UI.Data.Weapon.items[weaponIndex].Base.GetStatList(App.Enum.WEAPON_APPLY.EQUIP);
            SetStatList(equipStats, weaponLevel, weaponGrade, reforgeCount);

            // 보유 효과 스탯.
            SetCategoryTitle("UI_Arm_04");  // 보유 효과
            if (!isResult && passive.EquipPossess == 2) {
                SetNewReforgeStats();
            }

            StatsList havingStats = Global.Manager.UI.Data.Weapon.items[weaponIndex].Base.GetStatList(App.Enum.WEAPON_APPLY.HAVE);
            SetStatList(havingStats, weaponLevel, weaponGrade, reforgeCount);
        } else {
            // 보유 효과 스탯.
            SetCategoryTitle("UI_Arm_04");
            // For grade 6 the locked row is added whenever isResult is false, without checking the
            // passive.
            if (!isResult) {
                SetNewReforgeStats();
            }
            StatsList normalStats = new StatsList();
            StatsList holyStats = new StatsList();

            Global.Manager.UI.Util.SeparateHolyStat(weaponIndex, ref normalStats, ref holyStats);
            SetStatList(normalStats, weaponLevel, weaponGrade, reforgeCount);

            // 성무가 있는 경우 아래에 성무 잠재 요소 추가.
            SetCategoryTitle("UI_Arm_12");
            // Only this second section passes isLevelFx, so only its rows can show a lock together
            // with the open-level text.
            SetStatList(holyStats, weaponLevel, weaponGrade, reforgeCount, true);
        }

        itemGrid.Reposition();
    }

    private void SetCategoryTitle(string s) {
        WeaponStatsListItem statsItem = CreateWeaponStatsListItem();
        statsItem.SetTitle(s);
        weaponStatsListItems.Add(statsItem);
    }

    /// <summary>
    /// Always spawns at least four rows, padding with empty ones: 2 stats give 2 filled rows plus 2
    /// empty rows, while 6 stats give exactly 6 rows.
    /// </summary>
    private void SetStatList(StatsList statsList, int level, int grade, int reforgeCount = 0, bool isLevelFx = false) {
        int maxStat = Mathf.Max(4, statsList.Count);

        for (int i = 0; i < maxStat; i++) {
            WeaponStatsListItem statsItem = CreateWeaponStatsListItem();

            if (i < statsList.Count) {
                Stats stat = statsList[i];
                string statName = (Global.Manager.UI.Data).StatsName[stat.Target][stat.Type];
                float statValue = stat.GetValue(weaponIndex, level, grade, reforgeCount);
                string statValueStr = "-";
                // BUSTER_SEC values go through the float formatter; every other stat type uses
                // GetStatsString.
                if (stat.Type == App.Enum.STATS.BUSTER_SEC) {
                    statValueStr = (Global.Manager.UI.Data).GetStatsStringFloat(stat.Target, stat.Type, STATS_UNIT_TYPE.WEAPON, statValue, false);
                } else {
                    statValueStr = (Global.Manager.UI.Data).GetStatsString(stat.Target, stat.Type, STATS_UNIT_TYPE.WEAPON, statValue, false);
                }
                
                if (isLevelFx) {
                    // The lock flag is true when the stat's OpenLevel is above the weapon level,
                    // for example OpenLevel 30 at level 25. The text fills UI_ETC_231 with that
                    // open level.
                    statsItem.SetStats(statName, statValueStr, stat.ReforgeSlotCount, stat.OpenLevel > level, string.Format(Global.Manager.UI.Util.UIText("UI_ETC_231"), stat.OpenLevel));
                } else {
                    statsItem.SetStats(statName, statValueStr, stat.ReforgeSlotCount, false, string.Empty);
                }
            } else {
                statsItem.SetEmptyStats();
            }

            weaponStatsListItems.Add(statsItem);
        }
    }

    private WeaponStatsListItem CreateWeaponStatsListItem() {
        // The prefab is loaded on every call. Rows come from SimplePool and go back through
        // SimplePool.Despawn at the start of SetInfo.
        GameObject prefab = (GameObject)Resources.Load("UI/Weapon/WeaponStatsListItem");
        WeaponStatsListItem statsItem = SimplePool.Spawn(prefab, Vector3.zero, Quaternion.identity).GetComponent<WeaponStatsListItem>();
        statsItem.transform.SetParent(itemGrid.transform, false);
        // Moving each row to the last sibling keeps the grid's child order the same as the order
        // in which rows are created.
        statsItem.transform.SetAsLastSibling();
        statsItem.gameObject.SetActive(true);
        return statsItem;
    }

    private void SetNewReforgeStats() {
        WeaponStatsListItem statsItem = CreateWeaponStatsListItem();
        statsItem.SetNewReforgeStatsLocked();
        weaponStatsListItems.Add(statsItem);
    }
}
