/*
 * Shows the outcome of a reforge: the weapon's title, a WeaponInfoPopupLeft block, a
 * before-and-after stat list and a sentence describing the slot that changed, followed by a
 * particle effect. Init takes the weapon index and the ID of the stat that was just set, then
 * SetData redraws everything in a fixed order. The first Init also instantiates the info block,
 * attaches the effect under that block's FxPivot and wires the close button, which ends the panel.
 * Stat rows are pooled and rebuilt on every Init. They use the same sections and four-row padding
 * as WeaponReforgePanelWeaponStatList, but without the locked new-reforge row.
 */
using App;
using App.UI;
using static App.UI.Data;
using Core.BigInt;
using Core.Utils;
using static Global;
using System;
using System.Collections.Generic;
using TBL;
using TBL.Data;
using UnityEngine;

public class WeaponReforgeResultPanel : TSBasePanel {

    [SerializeField]
    private UILabel labelName;
    [SerializeField]
    private UILabel labelGrade;
    [SerializeField]
    private UISprite iconGrade;
    [SerializeField]
    private UISprite iconNameBg;
    [SerializeField]
    private UIButton btnClose;

    [SerializeField]
    private Transform weaponInfoPivot;

    [SerializeField]
    private UIGrid statsItemGrid;
    [SerializeField]
    private UILabel labelResultStatDesc;   // 선택한 재련 슬롯 설명

    /// <summary>
    /// Stays 0 until the first Init has built the info block, the effect and the button event, then
    /// becomes 1.
    /// </summary>
    private int isInit = 0;

    private int weaponIdx;
    /// <summary>
    /// Stat ID taken from data[1]. A row whose stat.ID equals it and whose slot count equals the
    /// current reforge count is drawn as the newly reforged entry.
    /// </summary>
    private int latestStatIdx;
    private int latestStatSlotIdx;

    /// <summary>
    /// Particle systems under the effect instance. The list stays null until SetFx runs, and PlayFx
    /// checks for that.
    /// </summary>
    private List<ParticleSystem> fxList;

    private WeaponInfoPopupLeft weaponInfo;
    private List<WeaponUpgradeStatsListItem> weaponStatsListItems = new List<WeaponUpgradeStatsListItem>();

    public override void Init(App.Enum.UI_PANEL panel, params object[] data) {
        base.Init(panel, data);

        if (isInit.Equals(0)) {
            isInit = 1;
            // weaponInfo must exist before SetFx runs, because SetFx parents the effect under
            // weaponInfo.FxPivot.
            GameObject go = Global.Manager.Resource.LoadUiResource("UI/Weapon/WeaponInfoPopupLeft", true);
            Global.Manager.UI.Util.SetChild(weaponInfoPivot.gameObject, go);
            weaponInfo = go.GetComponent<WeaponInfoPopupLeft>();

            SetFx();
            SetEvents();
        }

        // data must hold boxed ints, with the weapon index at 0 and the stat ID at 1; the casts
        // throw otherwise.
        weaponIdx = (int)data[0];
        latestStatIdx = (int)data[1];

        SetData();
    }

    /// <summary>
    /// The title, info block and stat list are set before the effect plays. SetStatsList also
    /// rewrites the result description when a row matches.
    /// </summary>
    private void SetData() {
        SetTitle();
        weaponInfo.SetData(weaponIdx);
        SetStatsList();
        PlayFx();
    }

    private void SetTitle() {
        CArms item = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];

        labelName.text = item.Name;
        iconGrade.spriteName = WeaponUtil.GetGradeIconName(item.Grade);
        iconNameBg.spriteName = WeaponUtil.GetGradeBackground(item.Grade);

        labelGrade.text = Global.Manager.UI.Util.UIText(Global.Manager.UI.Data.GradeInfo[item.Grade].text);
        labelGrade.color = Global.Manager.UI.Data.GradeInfo[item.Grade].gradeName;
    }

    private void SetStatsList() {
        // 타이틀, 정보를 삭제하고 다시 만들기
        weaponStatsListItems.ForEach(statsItem => {
            SimplePool.Despawn(statsItem.gameObject);
        });

        weaponStatsListItems.Clear();

        int weaponLevel = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Level;
        int weaponGrade = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Grade;
        int reforgeCount = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.ReforgeCount;
        // The grade used here comes from the item's Desc, while the values below use the item's
        // Base level, grade and reforge count.
        bool isHoly = Global.Manager.UI.Data.Weapon.items[weaponIdx].Desc.Grade == 6;
        if (isHoly) {
            // 보유 효과 스탯.
            SetCategoryTitle("UI_Arm_04");
            StatsList normalStats = new StatsList();
            StatsList holyStats = new StatsList();

            Global.Manager.UI.Util.SeparateHolyStat(weaponIdx, ref normalStats, ref holyStats);
            SetStatList(normalStats, weaponLevel, weaponGrade, reforgeCount);

            // 성무가 있는 경우 아래에 성무 잠재 요소 추가.
            SetCategoryTitle("UI_Arm_12");
            SetStatList(holyStats, weaponLevel, weaponGrade, reforgeCount, true);
        } else {
            // 장착 효과 스탯.
            SetCategoryTitle("UI_Arm_03");  // 장착 효과
            StatsList equipStats = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.GetStatList(App.Enum.WEAPON_APPLY.EQUIP);
            SetStatList(equipStats, weaponLevel, weaponGrade, reforgeCount);

            // 보유 효과 스탯.
            SetCategoryTitle("UI_Arm_04");  // 보유 효과
            StatsList havingStats = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.GetStatList(App.Enum.WEAPON_APPLY.HAVE);
            SetStatList(havingStats, weaponLevel, weaponGrade, reforgeCount);

        }

        statsItemGrid.Reposition();
    }

    // 무기 효과 타이틀
    private void SetCategoryTitle(string s) {
        WeaponUpgradeStatsListItem statsItem = CreateWeaponStatsListItem();
        statsItem.SetTitle(s);
        weaponStatsListItems.Add(statsItem);
    }

    // 스텟정보 만들기
    private void SetStatList(StatsList statsList, int level, int grade, int reforgeCount = 0, bool isLevelFx = false) {
        // Each section gets at least four rows; any missing entries become empty rows.
        int maxStat = Mathf.Max(4, statsList.Count);

        for (int i = 0; i < maxStat; i++) {
            WeaponUpgradeStatsListItem statsItem = CreateWeaponStatsListItem();

            if (i < statsList.Count) {
                Stats stat = statsList[i];
                string statName = (Global.Manager.UI.Data).StatsName[stat.Target][stat.Type];
                // Both conditions must hold. For example, with latestStatIdx 12 and reforgeCount
                // 2, only a stat with ID 12 and ReforgeSlotCount 2 takes this branch.
                if (latestStatIdx == stat.ID && stat.ReforgeSlotCount == reforgeCount) {
                    // 재련 후 값 표시
                    string statValueStr = "-";
                    float statValue = stat.GetValue(weaponIdx, level, grade, reforgeCount);
                    if (stat.Type == App.Enum.STATS.BUSTER_SEC) {
                        statValueStr = (Global.Manager.UI.Data).GetStatsStringFloat(stat.Target, stat.Type, STATS_UNIT_TYPE.WEAPON, statValue, false);
                    } else {
                        statValueStr = (Global.Manager.UI.Data).GetStatsString(stat.Target, stat.Type, STATS_UNIT_TYPE.WEAPON, statValue, false);
                    }

                    statsItem.SetNewReforgeStats(statName, statValueStr, reforgeCount);

                    string str = Global.Manager.UI.Util.UIText("UI_REFORGE_009");//{0} 슬롯에 포함되어있는 {1}이(가) 다른 잠재능력 {2}(으)로 재설정 되었습니다.


                    // The category named in the sentence comes from the ArmsPassive row with the
                    // stat's ID: EquipPossess 1 uses the UI_Arm_03 text, and anything else uses
                    // UI_Arm_04. The description label is written only when a row matches;
                    // otherwise it keeps its earlier text.
                    if (Singleton<Table.Manager>.Inst.Reader.ArmsPassive[stat.ID].EquipPossess == 1) {
                        labelResultStatDesc.text = string.Format(str, Global.Manager.UI.Util.UIText("UI_Arm_03"), Global.Manager.UI.Util.UIText(statName), statValueStr);
                    } else {
                        labelResultStatDesc.text = string.Format(str, Global.Manager.UI.Util.UIText("UI_Arm_04"), Global.Manager.UI.Util.UIText(statName), statValueStr);
                    }

                } else {
                    // 기존 스텟 값
                    string statValueStr = "-";
                    // Every other row shows the value from one reforge earlier next to the current
                    // value. With reforgeCount 2, the before value is computed with 1 and the
                    // after value with 2.
                    float statValue = stat.GetValue(weaponIdx, level, grade, reforgeCount - 1);
                    if (stat.Type == App.Enum.STATS.BUSTER_SEC) {
                        statValueStr = (Global.Manager.UI.Data).GetStatsStringFloat(stat.Target, stat.Type, STATS_UNIT_TYPE.WEAPON, statValue, false);
                    } else {
                        statValueStr = (Global.Manager.UI.Data).GetStatsString(stat.Target, stat.Type, STATS_UNIT_TYPE.WEAPON, statValue, false);
                    }

                    string afterStatValStr = "-";
                    float afterStatVal = stat.GetValue(weaponIdx, level, grade, reforgeCount);
                    if (stat.Type == App.Enum.STATS.BUSTER_SEC) {
                        afterStatValStr = (Global.Manager.UI.Data).GetStatsStringFloat(stat.Target, stat.Type, STATS_UNIT_TYPE.WEAPON, afterStatVal, false);
                    } else {
                        afterStatValStr = (Global.Manager.UI.Data).GetStatsString(stat.Target, stat.Type, STATS_UNIT_TYPE.WEAPON, afterStatVal, false);
                    }

                    if (isLevelFx) {
                        statsItem.SetStats(statName, statValueStr, afterStatValStr, stat.ReforgeSlotCount, stat.OpenLevel > level, string.Format(Global.Manager.UI.Util.UIText("UI_ETC_231"), stat.OpenLevel));
                    } else {
                        statsItem.SetStats(statName, statValueStr, afterStatValStr, stat.ReforgeSlotCount, false, string.Empty);
                    }
                }

            } else {
                statsItem.SetEmptyStats();
            }

            weaponStatsListItems.Add(statsItem);
        }
    }

    private WeaponUpgradeStatsListItem CreateWeaponStatsListItem() {
        // The prefab is loaded on each call. Rows are spawned from SimplePool and despawned at the
        // start of SetStatsList, and each one is moved last so that grid order follows creation
        // order.
        GameObject prefab = (GameObject)Resources.Load("UI/Weapon/WeaponUpgradeStatsListItem");
        WeaponUpgradeStatsListItem statsItem = SimplePool.Spawn(prefab, Vector3.zero, Quaternion.identity).GetComponent<WeaponUpgradeStatsListItem>();
        statsItem.transform.SetParent(statsItemGrid.transform, false);
        statsItem.transform.SetAsLastSibling();
        statsItem.gameObject.SetActive(true);

        return statsItem;
    }

    private void SetFx() {
        fxList = new List<ParticleSystem>();

        // The loaded effect is added under FxPivot and renamed fx. Its direct children are
        // gathered so that PlayFx can restart them on every SetData.
        Transform fxTransform = NGUITools.AddChild(weaponInfo.FxPivot.gameObject, Global.Manager.Resource.LoadUiResource("Effects/UI/eff_UI_trans", true)).transform;
        fxTransform.name = "fx";

        for (int i = 0, end = fxTransform.childCount; i < end; i++) {
            fxList.Add(fxTransform.GetChild(i).GetComponent<ParticleSystem>());
        }
    }

    private void PlayFx() {
        // Guards against calls made before SetFx has filled the list.
        if(fxList == null) { return; }

        for (int i = 0, end = fxList.Count; i < end; i++) {
            fxList[i].Play();
        }
    }

    private void SetEvents() {
        EventDelegate.Add(btnClose.onClick, OnClickBtnClose);
    }

    private void OnClickBtnClose() {
        EndPanel();
    }
}
