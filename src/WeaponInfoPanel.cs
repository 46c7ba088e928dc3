/*
 * Shows a detail panel for one weapon, chosen by the index passed as data[0]: a title, a left-side
 * summary, and a grid of stat rows rebuilt on every Init. The summary prefab is loaded and
 * parented only on the first Init, when the close handler is also wired, and later calls reuse it.
 * Stat rows come from a pool through CreateWeaponStatsListItem and are kept in
 * weaponStatsListItems, so the next Init can despawn them before it builds new ones. The rows
 * shown depend on whether the weapon is a craft weapon, a holy weapon (table grade 6) or an
 * ordinary one.
 */
using System;
using System.Collections.Generic;
using App;
using App.Enum;
using UnityEngine;
using TBL;
using TBL.Data;

public class WeaponInfoPanel : TSBasePanel
{
    [SerializeField]
    private UIButton buttonClose;

    [SerializeField]
    private Title title;

    [SerializeField]
    private Transform weaponInfoPivot;

    [SerializeField]
    private UIGrid itemGrid;

    List<WeaponStatsListItem> weaponStatsListItems = new List<WeaponStatsListItem>();

    /// <summary>
    /// Works as a 0/1 flag. Once it is 1, later Init calls skip the prefab load and the click
    /// registration, so reopening the panel adds no duplicate child and no second close delegate.
    /// </summary>
    private int isInit = 0;
    private WeaponInfoPopupLeft weaponInfo = null;
    private int weaponIndex = 0;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (isInit.Equals(0))
        {
            isInit = 1;

            GameObject go = Global.Manager.Resource.LoadUiResource("UI/Weapon/WeaponInfoPopupLeft", true);
            Global.Manager.UI.Util.SetChild(weaponInfoPivot.gameObject, go);
            weaponInfo = go.GetComponent<WeaponInfoPopupLeft>();
            EventDelegate.Add(buttonClose.onClick, OnClickButtonClose);
        }

        // data[0] must be a boxed int, or the unboxing cast throws. The index is kept in a field
        // because SetStatList reads it when it computes stat values.
        weaponIndex = (int) data[0];
        title.SetData(weaponIndex);

        weaponInfo.SetData(weaponIndex);

        // The holy check reads the static arms table. Level, grade and reforge count below come
        // from the player's weapon data, so both need an entry for this index.
        bool isHolyWeapon = (Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIndex].Grade == 6);

        int level = Global.Manager.UI.Data.Weapon.items[weaponIndex].Base.Level;
        int grade = Global.Manager.UI.Data.Weapon.items[weaponIndex].Base.Grade;
        int reforgeCount = Global.Manager.UI.Data.Weapon.items[weaponIndex].Base.ReforgeCount;

        // Returns last time's rows to the pool before clearing the list. Clearing without
        // despawning would leave those rows parented under the grid.
        weaponStatsListItems.ForEach(statsItem=> {
            Core.Utils.SimplePool.Despawn(statsItem.gameObject);
        });
        weaponStatsListItems.Clear();

        // Three layouts. Craft weapons get one heading plus material-exp rows. Ordinary weapons
        // get an equip section and a have section. Holy weapons split their stats into a normal
        // section and a holy section, and only the holy rows show the open-level lock.
        if (WeaponUtil.IsCraftWeapon(weaponIndex))
        {
            SetCategoryTitle("UI_REFORGE_028");

            SetCraftStatList(weaponIndex);
        }
        else if (isHolyWeapon == false)
        {
            SetCategoryTitle("UI_Arm_03");

            StatsList statsList = Global.Manager.UI.Data.Weapon.items[weaponIndex].Base
                .GetStatList(WEAPON_APPLY.EQUIP);

            SetStatList(statsList, level, grade, reforgeCount);

            SetCategoryTitle("UI_Arm_04");

            StatsList haveStatsList = Global.Manager.UI.Data.Weapon.items[weaponIndex].Base
                .GetStatList(WEAPON_APPLY.HAVE);
            SetStatList(haveStatsList, level, grade, reforgeCount);
        }
        else
        {
            SetCategoryTitle("UI_Arm_04");

            StatsList normalStats = new StatsList();
            StatsList holyStats = new StatsList();

            Global.Manager.UI.Util.SeparateHolyStat(weaponIndex, ref normalStats, ref holyStats);
            SetStatList(normalStats, level, grade, reforgeCount);

            SetCategoryTitle("UI_Arm_12");

            SetStatList(holyStats, level, grade, reforgeCount, true);
        }
        
        // Runs after every row is added. Rows are appended as last siblings, so the grid lays them
        // out in the order they were created.
        itemGrid.Reposition();
    }
    /// <summary>
    /// Adds a heading row. Rows appear in call order, so a heading must be added before the stat
    /// rows of its section.
    /// </summary>
    private void SetCategoryTitle(string s)
    {
        WeaponStatsListItem item = CreateWeaponStatsListItem();
        item.SetTitle(s);
        weaponStatsListItems.Add(item);
    }
    /// <summary>
    /// Builds one section at least four rows tall. For example, 2 stats give 2 filled rows and 2
    /// empty rows, while 6 stats give 6 filled rows and no empty ones.
    /// </summary>
    private void SetStatList(StatsList statsList, int level, int grade, int reforgeCount = 0 /* 재련값 처리 */, bool isLevelFx = false)
    {
        // 4개 (슬롯)공간이 고정돼 있으므로
        int stateListSlotSize = Mathf.Max(4, statsList.Count);

        for (int i = 0; i < stateListSlotSize; i++)
        {
            WeaponStatsListItem item = CreateWeaponStatsListItem();

            if (i < statsList.Count)
            {
                Stats stat = statsList[i];

                // The display name is looked up by the stat's Target first, then its Type.
                string statName = Global.Manager.UI.Data.StatsName[stat.Target][stat.Type];
                float statValue = stat.GetValue(weaponIndex, level, grade, reforgeCount);
                string statsValue = "-";

                // BUSTER_SEC values go through the float formatter, and every other type uses
                // GetStatsString.
                if (stat.Type == STATS.BUSTER_SEC)
                {
                    statsValue = Global.Manager.UI.Data.GetStatsStringFloat(stat.Target, stat.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, statValue);
                }
                else
                {
                    statsValue = Global.Manager.UI.Data.GetStatsString(stat.Target, stat.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, statValue);
                }
                
                // In the holy section, a row is flagged locked when the stat's OpenLevel is above
                // the weapon's current level. The UI_ETC_231 text is formatted with that
                // OpenLevel.
                if(isLevelFx)
                {
                    item.SetStats(
                        statName,
                        statsValue,
                        stat.ReforgeSlotCount,
                        stat.OpenLevel > level,
                        string.Format(Global.Manager.UI.Util.UIText("UI_ETC_231"), stat.OpenLevel)
                    );
                }
                else
                {
                    item.SetStats(
                        statName,
                        statsValue,
                        stat.ReforgeSlotCount
                    );
                }
            }
            else
            {
                item.SetEmptyStats();
            }

            weaponStatsListItems.Add(item);
        }
    }
    /// <summary>
    /// Always builds four rows: the first shows the material exp with a "+" prefix, and the other
    /// three are empty.
    /// </summary>
    private void SetCraftStatList(int weaponIdx)
    {
        // 4개 (슬롯)공간이 고정돼 있으므로
        int stateListSlotSize = 4;
        int itemCount = 1;

        for (int i = 0; i < stateListSlotSize; i++)
        {
            WeaponStatsListItem item = CreateWeaponStatsListItem();

            if (i < itemCount)
            {
                string statName = Global.Manager.UI.Util.UIText("UI_StatName_063");
                string expValue = "+" + WeaponUtil.GetMaterialExp(weaponIdx).ToString();

                item.SetCraftStat(statName, expValue);
            }
            else
            {
                item.SetEmptyStats();
            }

            weaponStatsListItems.Add(item);
        }
    }
    /// <summary>
    /// Loads the prefab by path on each call and spawns an instance from SimplePool. It parents the
    /// instance under the grid, keeping its local transform, and moves it to last sibling so grid
    /// order follows call order. It then activates the instance; the caller must add it to
    /// weaponStatsListItems so it can be despawned later.
    /// </summary>
    private WeaponStatsListItem CreateWeaponStatsListItem()
    {
        GameObject prefab = (GameObject)Resources.Load("UI/Weapon/WeaponStatsListItem2");
        WeaponStatsListItem item = Core.Utils.SimplePool.Spawn(prefab, Vector3.zero, Quaternion.identity).GetComponent<WeaponStatsListItem>();

        item.transform.SetParent(itemGrid.transform, false /* 노 월드 포지션 스테이즈 */);
        item.transform.SetAsLastSibling();
        item.gameObject.SetActive(true);

        return item;
    }

    void OnClickButtonClose()
    {
        EndPanel();
    }
    /// <summary>
    /// 무기 상세보기 상단 제목
    /// </summary>
    [Serializable]
    public class Title
    {
        [SerializeField]
        private UISprite iconGrade;

        [SerializeField]
        private UISprite iconNameBg;

        [SerializeField]
        private UILabel labelName;

        [SerializeField]
        private UILabel labelGrade;

        /// <summary>
        /// The table grade picks the icon, the background, and the GradeInfo entry whose text key
        /// and gradeName color style the grade label.
        /// </summary>
        public void SetData(int weaponIdx)
        {
            CArms record = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];

            labelName.text = record.Name;

            iconGrade.spriteName = WeaponUtil.GetGradeIconName(record.Grade);
            iconNameBg.spriteName = WeaponUtil.GetGradeBackground(record.Grade);

            labelGrade.text = Global.Manager.UI.Util.UIText(Global.Manager.UI.Data.GradeInfo[record.Grade].text);
            labelGrade.color = Global.Manager.UI.Data.GradeInfo[record.Grade].gradeName;
        }
    }
}
