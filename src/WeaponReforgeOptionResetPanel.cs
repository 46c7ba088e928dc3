/*
 * Drives a panel for re-rolling one reforge option of a weapon. Init stores the weapon index from
 * data[0] and calls SetData, which fills the title, the weapon info, up to three ReforgeItem rows
 * and the cost and mileage footer, and finds the previous and next reforge-enabled weapons. The
 * user focuses a row and then pays with stones, or with mileage through a stat list panel that
 * calls back with a group index; both paths end in ReqResetReforgeWeaponOption. The handlers share
 * the selected row index and the isAction flag, and a successful reply updates user data, rebuilds
 * the panel through SetData and plays that row's star effect.
 */
using Core;
using Core.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

public class WeaponReforgeOptionResetPanel : TSBasePanel
{
    /// <summary>
    /// Header showing the weapon's name, grade icon, name background and grade text, all looked up
    /// from the Arms table row and from the grade info entry keyed by that row's Grade.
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
        /// weaponIdx is used directly as the Arms table key, and labelGrade takes both its
        /// localized text and its colour from the same GradeInfo entry.
        /// </summary>
        public void SetData(int weaponIdx)
        {
            TBL.Data.CArms arms = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];
            this.labelName.text = arms.Name;
            this.iconGrade.spriteName = WeaponUtil.GetGradeIconName(arms.Grade);
            this.iconNameBg.spriteName = WeaponUtil.GetGradeBackground(arms.Grade);
            this.labelGrade.text = Global.Manager.UI.Util.UIText(Global.Manager.UI.Data.GradeInfo[arms.Grade].text);
            this.labelGrade.color = Global.Manager.UI.Data.GradeInfo[arms.Grade].gradeName;
        }
    }

    /// <summary>
    /// One reforge option row with three alternate child groups (equip, collection, empty), of
    /// which Init or SetEmpty leaves at most one visible; index 0 of iconLights, labelTitles and
    /// labelStats belongs to the equip group and index 1 to the collection group.
    /// </summary>
    [Serializable]
    public class ReforgeItem
    {
        [SerializeField]
        private GameObject go;
        [SerializeField]
        private UIButton button;
        [SerializeField]
        private GameObject equipSet;
        [SerializeField]
        private GameObject collectionSet;
        [SerializeField]
        private GameObject emptySet;
        [SerializeField]
        private UISprite[] iconLights;
        [SerializeField]
        private UILabel[] labelTitles;
        [SerializeField]
        private UILabel[] labelStats;
        [SerializeField]
        private UILabel labelEmpty;

        /// <summary>
        /// Particle systems taken from the children of the normal and special star effect prefabs;
        /// InitFx fills each list once, so a non-empty list means its prefab is already attached
        /// under the row.
        /// </summary>
        private List<ParticleSystem> starFxListNormal = new List<ParticleSystem>();
        private List<ParticleSystem> starFxListSpecial = new List<ParticleSystem>();
 
        /// <summary>
        /// isEmpty is true from SetEmpty until the next Init; applyType and curStats are what the
        /// mileage reset hands on to the stat list panel.
        /// </summary>
        private bool isFocused;
        private bool isEmpty;
        private App.Enum.WEAPON_APPLY applyType;
        private App.Stats curStats;

        public UIButton Button { get { return this.button; } }
        public bool IsFocused { get { return this.isFocused; } }
        public bool IsEmpty { get { return this.isEmpty; } }
        public App.Stats CurStats { get { return this.curStats; } }
        public App.Enum.WEAPON_APPLY ApplyType { get { return this.applyType; } }

        public void Init(int weaponIdx, App.Enum.WEAPON_APPLY apply_type, App.Stats stats)
        {
            // 열리기전에 fx를 생성
            InitFx(true);
            // Both effect lists are stopped and hidden on every Init so that a star effect played
            // for an earlier reset does not keep showing after the row is refilled.
            InitFx(false);
            this.starFxListNormal.ForEach(i => {
                i.gameObject.SetActive(false);
                i.Stop();
            });
            this.starFxListSpecial.ForEach(i => {
                i.gameObject.SetActive(false);
                i.Stop();
            });
            // Clears the flag that SetEmpty may have set while this row was an empty slot for a
            // previously shown weapon.
            isEmpty = false;
            SetUnFocus();

            this.applyType = apply_type;
            this.curStats = stats;

            this.go.SetActive(true);

            // Level, grade and reforge count come from the player's weapon item, not the table
            // row, so the shown value reflects the weapon's current state.
            int level = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Level;
            int grade = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.Grade;
            int reforgeCount = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.ReforgeCount;
            string statName = Global.Manager.UI.Data.StatsName[stats.Target][stats.Type];
            float statValue = stats.GetValue(weaponIdx, level, grade, reforgeCount);
            string valueStr = "-";
            // BUSTER_SEC is formatted with the float formatter; every other stat type goes through
            // GetStatsString.
            if (stats.Type == App.Enum.STATS.BUSTER_SEC)
            {
                valueStr = Global.Manager.UI.Data.GetStatsStringFloat(stats.Target, stats.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, statValue);
            }
            else
            {
                valueStr = Global.Manager.UI.Data.GetStatsString(stats.Target, stats.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, statValue);
            }
            this.emptySet.SetActive(false);
            // At most one of equipSet and collectionSet becomes active: EQUIP shows the equip
            // group, HAVE the collection group, and any other value leaves both hidden so no label
            // is written below.
            this.equipSet.SetActive(apply_type == App.Enum.WEAPON_APPLY.EQUIP);
            this.collectionSet.SetActive(apply_type == App.Enum.WEAPON_APPLY.HAVE);
            // The activeSelf checks read the state just set above, so only the labels of the
            // visible group are written.
            if (this.equipSet.activeSelf == true)
            {
                this.iconLights[0].gameObject.SetActive(false);
                // The title is a localized prefix in square brackets followed by the localized
                // stat name.
                this.labelTitles[0].text = string.Format("[{0}]{1}", Global.Manager.UI.Util.UIText("UI_Arm_03"), Global.Manager.UI.Util.UIText(statName));
                this.labelStats[0].text = valueStr;
            }
            if (this.collectionSet.activeSelf == true)
            {
                this.iconLights[1].gameObject.SetActive(false);
                this.labelTitles[1].text = string.Format("[{0}]{1}", Global.Manager.UI.Util.UIText("UI_Arm_04"), Global.Manager.UI.Util.UIText(statName));
                this.labelStats[1].text = valueStr;
            }
        }

        /// <summary>
        /// n is the zero-based slot index and is shown one-based in the localized format, so slot 2
        /// is shown as 3.
        /// </summary>
        public void SetEmpty(int n)
        {
            this.isEmpty = true;
            this.equipSet.SetActive(false);
            this.collectionSet.SetActive(false);
            this.emptySet.SetActive(true);
            this.labelEmpty.text = string.Format(Global.Manager.UI.Util.UIText("UI_REFORGE_024"), n + 1);
        }

        /// <summary>
        /// Toggles rather than sets; the panel's SetFocus unfocuses every row first, so when called
        /// from there the row always ends up focused.
        /// </summary>
        public void SetFocus()
        {
            this.isFocused = !this.isFocused;
            this.iconLights[0].gameObject.SetActive(isFocused);
            this.iconLights[1].gameObject.SetActive(isFocused);
        }

        public void SetUnFocus()
        {
            this.isFocused = false;
            this.iconLights[0].gameObject.SetActive(isFocused);
            this.iconLights[1].gameObject.SetActive(isFocused);
        }

        /// <summary>
        /// Clears the texts of both groups so the old value is not seen while a reset request is
        /// pending; Init writes them again when SetData runs after the reply.
        /// </summary>
        public void SetBlank()
        {
            this.labelTitles[0].text = string.Empty;
            this.labelStats[0].text = string.Empty;
            this.labelTitles[1].text = string.Empty;
            this.labelStats[1].text = string.Empty;
        }

        /// <summary>
        /// With the default argument the special list plays, and true plays the normal list; Init
        /// must have filled the lists first, otherwise nothing plays.
        /// </summary>
        public void PlayFx(bool is_normal = false)
        {
            if (is_normal == true)
            {
                this.starFxListNormal.ForEach(i =>
                {
                    i.gameObject.SetActive(true);
                    i.Play();
                });
            }
            else
            {
                this.starFxListSpecial.ForEach(i =>
                {
                    i.gameObject.SetActive(true);
                    i.Play();
                });
            }
        }

        /// <summary>
        /// Loads the effect prefab once per list, parents it under the row's object at the local
        /// origin, and collects the ParticleSystem of each direct child in child order.
        /// </summary>
        private void InitFx(bool is_normal)
        {
            if (is_normal == true)
            {
                // Returning early here keeps repeated Init calls from attaching another copy of
                // the prefab under the row.
                if (this.starFxListNormal.Count > 0)
                {
                    return;
                }
            }
            else
            {
                if (this.starFxListSpecial.Count > 0)
                {
                    return;
                }
            }

            string path = (is_normal == true) 
                ? "Effects/UI/eff_UI_WeaponStarRwPanel_StarListGrp_normal"
                : "Effects/UI/eff_UI_WeaponStarRwPanel_StarListGrp_special";
            GameObject target = Global.Manager.Resource.LoadUiResource(path, true);
            Global.Manager.UI.Util.SetChild(this.go.gameObject, target);
            target.transform.localPosition = Vector3.zero;
            if (is_normal == true)
            {
                for (int i = 0, iMax = target.transform.childCount; i < iMax; ++i)
                {
                    this.starFxListNormal.Add(target.transform.GetChild(i).GetComponent<ParticleSystem>());
                }
            }
            else
            {
                for (int i = 0, iMax = target.transform.childCount; i < iMax; ++i)
                {
                    this.starFxListSpecial.Add(target.transform.GetChild(i).GetComponent<ParticleSystem>());
                }
            }
        }
    }

    [SerializeField]
    private WeaponInfoPopupLeft weaponInfo;
    [SerializeField]
    private UIButton buttonClose;
    [SerializeField]
    private UIButton buttonHelp;
    [SerializeField]
    private UIButton buttonPrev;
    [SerializeField]
    private UIButton buttonNext;
    [SerializeField]
    private UIButton buttonReset;
    [SerializeField]
    private UIButton buttonMileageReset;
    [SerializeField]
    private UIButton buttonWeaponInfo;

    [SerializeField]
    private Title title;
    [SerializeField]
    private UISprite iconAsset;
    [SerializeField]
    private UISprite iconResetCost;
    [SerializeField]
    private UISprite iconResetMileageCost;
    [SerializeField]
    private UILabel labelStones;
    [SerializeField]
    private UILabel labelResetCost;
    [SerializeField]
    private UILabel labelMileageResetCost;
    [SerializeField]
    private UILabel labelMileageCount;
    [SerializeField]
    private UISprite iconMileage;
    [SerializeField]
    private UISlider mileageBar;
    [SerializeField]
    private UIGrid itemGrid;
    /// <summary>
    /// SetStarStats pads the rows up to index 2 and SetEvents wires indices 0 to 2, so this array
    /// needs at least three entries.
    /// </summary>
    [SerializeField]
    private ReforgeItem[] reforgeStatItems;
    [SerializeField]
    private GameObject buttonResetBlockCoverObj;
    [SerializeField]
    private GameObject buttonMileageResetBlockCoverObj;
    [SerializeField]
    private UILabel labelMileageTitle;

    /// <summary>
    /// Both are 0/1 flags: isInit guards the one-time event wiring, and isAction blocks a second
    /// reset request until the reply to the first has arrived.
    /// </summary>
    private int isInit = 0;
    private int isAction = 0;
    private int weaponIdx;
    /// <summary>
    /// -1 means no row is focused; while it is negative both reset buttons show a popup instead of
    /// sending a request.
    /// </summary>
    private int selected = -1;
    /// <summary>
    /// Set in SetData from the Arms grade, it picks the asset, cost constants, mileage source,
    /// icons and texts everywhere below.
    /// </summary>
    private bool isHoly;
    private int normalResetCost;
    /// <summary>
    /// Negative when there is no neighbouring weapon, in which case the matching button is hidden.
    /// </summary>
    private int prevIdx;
    private int nextIdx;

    #region FUNCTIONS
    // 부모 쪽이랑 연결할 손잡이 역할
    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        // data[0] must be a boxed int weapon index, since the cast throws otherwise. Selection and
        // the busy flag are reset on every open, while events are wired only on the first.
        base.Init(panel, data);
        if(this.isInit.Equals(0) == true)
        {
            isInit = 1;

            SetEvents();
        }

        this.selected = -1;
        this.isAction = 0;
        this.weaponIdx = (int)data[0];
        SetData();

        // The first refresh runs after 1 second and then every 60 seconds, and OnDisable cancels
        // it.
        InvokeRepeating("UpdateNormalResetCost", 1.0f, 60.0f);
    }

    public override void OpenAniEndEvent () {
        base.OpenAniEndEvent();
        // The grid is repositioned only once the open animation has ended.
        this.itemGrid.Reposition();
    }

    private void UpdateNormalResetCost()
    {
        // The recalculation is skipped while the panel is not active in the hierarchy.
        if (gameObject.activeInHierarchy == true)
        {
            this.normalResetCost = CalculateCostNomalReset();
            SetBottomGroup();
        }
    }

    void OnDisable()
    {
        CancelInvoke("UpdateNormalResetCost");
    }
    #endregion

    #region DATA
    /// <summary>
    /// Rebuilds the whole panel from weaponIdx, on open, on prev/next and after every reset reply.
    /// isHoly must be set before UpdateAsset, the cost calculation and SetBottomGroup read it, and
    /// normalResetCost must be set before SetBottomGroup compares the stones against it.
    /// </summary>
    private void SetData()
    {
        TBL.Data.CArms target = Singleton<Table.Manager>.Inst.Reader.Arms[this.weaponIdx];
        this.isHoly = target.Grade == 6;
        title.SetData(this.weaponIdx);
        weaponInfo.SetData(this.weaponIdx);
        SetStarStats();
        UpdateAsset();
        this.normalResetCost = CalculateCostNomalReset();
        SetBottomGroup();
        SetPrevNextButtons();
    }

    /// <summary>
    /// Fills rows in order from the weapon's reforge passives and skips any passive whose
    /// EquipPossess is neither 1 nor 2, so idx counts filled rows only and the rest up to three are
    /// marked empty. Example: passives with EquipPossess 1, 3, 2 fill rows 0 and 1 and leave row 2
    /// empty.
    /// </summary>
    private void SetStarStats()
    {
        int idx = 0;
        App.UI.WeaponItem item = Global.Manager.UI.Data.Weapon.items[this.weaponIdx];
        List<int> passiveIdxList = item.Base.GetReforgePassiveIndices();
        for (int i = 0, iMax = passiveIdxList.Count; i < iMax; ++i)
        {
            TBL.Data.CArmsPassive p = Singleton<Table.Manager>.Inst.Reader.ArmsPassive[passiveIdxList[i]];
            // Stats objects come from the shared pool, and Init receives the one-based position in
            // the full passive list, skipped passives included.
            App.Stats stats = Global.Pool.Stats.GetObject(null);
            stats.Init(p, i + 1);
            if (p.EquipPossess == 1)
            {
                this.reforgeStatItems[idx].Init(weaponIdx, App.Enum.WEAPON_APPLY.EQUIP, stats);
                ++idx;
            }
            else if (p.EquipPossess == 2)
            {
                this.reforgeStatItems[idx].Init(weaponIdx, App.Enum.WEAPON_APPLY.HAVE, stats);
                ++idx;
            }
        }

        for (int i = idx; i < 3; ++i)
        {
            this.reforgeStatItems[i].SetEmpty(i);
        }

        // With no prior selection a row is auto-focused only when exactly one row was filled;
        // otherwise the kept selection is reapplied, so after a reset the same row stays focused.
        if (this.selected < 0)
        {
            if (idx == 1)
            {
                SetFocus(0);
            }
        }
        else
        {
            SetFocus(this.selected);
        }
    }

    /// <summary>
    /// Shows the stone type that matches isHoly, with the held amount formatted with thousands
    /// separators.
    /// </summary>
    private void UpdateAsset()
    {
        if (this.isHoly == false)
        {
            this.iconAsset.spriteName = "icon_weapon_rework_01";
            this.labelStones.text = Global.Data.User.Assets[App.Enum.ASSET.TIME_STONE].Value.ToString("n0");
        }
        else
        {
            this.iconAsset.spriteName = "icon_holy_stone_01";
            this.labelStones.text = Global.Data.User.Assets[App.Enum.ASSET.HOLY_STONE].Value.ToString("n0");
        }
    }

    // 하단 일반 이니셜라이즈 정리
    private void SetBottomGroup()
    {
        // 일반 재설정
        if (this.isHoly == false)
        {
            this.iconResetCost.spriteName = "icon_weapon_rework_01";
            // The block cover goes over the reset button whenever the held stones are below the
            // current cost.
            this.buttonResetBlockCoverObj.SetActive((Global.Data.User.Assets[App.Enum.ASSET.TIME_STONE].Value < normalResetCost));
        }
        else
        {
            this.iconResetCost.spriteName = "icon_holy_stone_01";
            this.buttonResetBlockCoverObj.SetActive((Global.Data.User.Assets[App.Enum.ASSET.HOLY_STONE].Value < normalResetCost));
        }
        this.labelResetCost.text = normalResetCost.ToString("n0");

        // 마일리지 재설정
        this.iconResetMileageCost.spriteName = (this.isHoly == true) ? "icon_weapon_rework_03" : "icon_weapon_rework_02";
        this.iconMileage.spriteName = (this.isHoly == true) ? "icon_weapon_rework_03" : "icon_weapon_rework_02";
        labelMileageTitle.text = (this.isHoly == true) ? Global.Manager.UI.Util.UIText("UI_REFORGE_027") : Global.Manager.UI.Util.UIText("UI_REFORGE_019");
        // A null mileage counts as 0; the count arrives as a string, and Convert.ToInt32 throws on
        // text that is not a number.
        App.Net.Mileage mileage = (this.isHoly == true) ? Global.Data.User.HolyWeaponReforgeMileage : Global.Data.User.WeaponReforgeMileage;
        string countStr = "0";
        if (mileage != null)
        {
            countStr = mileage.count;
        }
        int count = Convert.ToInt32(countStr);
        int mileageCost = (this.isHoly == true) 
            ? (int)Singleton<Table.Manager>.Inst.Reader.CONST["Craft_Cost_Holy_Mileage"].Value
            : (int)Singleton<Table.Manager>.Inst.Reader.CONST["Craft_Cost_Mileage"].Value;
        this.labelMileageCount.text = string.Format("{0}/{1}", count, mileageCost);
        // The bar fill is count over cost, capped at 1: 30 of 50 gives 0.6, and 70 of 50 gives 1.
        var mileageRate = (float)count / (float)mileageCost;
        if (mileageRate > 1.0f)
        {
            mileageRate = 1.0f;
        }
        this.mileageBar.value = mileageRate;
        this.labelMileageResetCost.text = mileageCost.ToString("n0");
        // The mileage block cover uses the same count and cost as the label, read again through
        // IsEnoughMileage.
        this.buttonMileageResetBlockCoverObj.SetActive(IsEnoughMileage() == false);
    }

    /// <summary>
    /// The cost is the base constant multiplied by the increment constant once per reset made
    /// today, clamped to the max. With base 100, increment 2, max 1000 and count 4 it goes 100,
    /// 200, 400, 800, 1600 and is then clamped to 1000; with count 0 it is the base.
    /// </summary>
    private int CalculateCostNomalReset()
    {
        int maxCost = (this.isHoly == true)
            ? (int)Singleton<Table.Manager>.Inst.Reader.CONST["Craft_Cost_Holy_Max"].Value
            : (int)Singleton<Table.Manager>.Inst.Reader.CONST["Craft_Cost_Max"].Value;
        int result = 0;
        int count = Global.Data.User.DayReforgeCount;
        if (this.isHoly == false)
        {
            result = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Craft_Cost_Normal"].Value;
            for (int i = 0; i < count; ++i)
            {
                // This check only stops further multiplying once the result is already over the
                // max; the check after the loop catches the last multiplication.
                if (result > maxCost)
                {
                    result = maxCost;
                    break;
                }
                result *= (int)Singleton<Table.Manager>.Inst.Reader.CONST["Craft_Cost_Inc"].Value;
            }
        }
        else
        {
            result = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Craft_Cost_Holy"].Value;
            for (int i = 0; i < count; ++i)
            {
                if (result > maxCost)
                {
                    result = maxCost;
                    break;
                }
                result *= (int)Singleton<Table.Manager>.Inst.Reader.CONST["Craft_Cost_Holy_Inc"].Value;
            }
        }
        // Also clamps the case of count 0 when the base itself is above the max.
        if (result > maxCost)
        {
            result = maxCost;
        }
        return result;
    }

    /// <summary>
    /// Reads the same count and cost as SetBottomGroup and is true once the count reaches the cost,
    /// so 50 of 50 is enough.
    /// </summary>
    private bool IsEnoughMileage()
    {
        App.Net.Mileage mileage = (this.isHoly == true) ? Global.Data.User.HolyWeaponReforgeMileage : Global.Data.User.WeaponReforgeMileage;
        string countStr = "0";
        if (mileage != null)
        {
            countStr = mileage.count;
        }
        int count = Convert.ToInt32(countStr);
        int mileageCost = (this.isHoly == true) 
            ? (int)Singleton<Table.Manager>.Inst.Reader.CONST["Craft_Cost_Holy_Mileage"].Value
            : (int)Singleton<Table.Manager>.Inst.Reader.CONST["Craft_Cost_Mileage"].Value;
        return count >= mileageCost;
    }

    private void SetPrevNextButtons()
    {
        // GAME_INFO_PANEL must already be in loadedPanel; it is asked with true for the previous
        // weapon and false for the next one.
        this.prevIdx = Global.Manager.UI.Panel.loadedPanel[App.Enum.UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().GetPrevNextWeaponIdxReforgeEnabled(this.weaponIdx, true);
        this.nextIdx = Global.Manager.UI.Panel.loadedPanel[App.Enum.UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().GetPrevNextWeaponIdxReforgeEnabled(this.weaponIdx, false);
        this.buttonPrev.gameObject.SetActive(prevIdx >= 0);
        this.buttonNext.gameObject.SetActive(nextIdx >= 0);
    }
    #endregion

    #region EVENTS
    /// <summary>
    /// The three row buttons are bound to fixed indices 0, 1 and 2 through separate handlers.
    /// </summary>
    private void SetEvents()
    {
        EventDelegate.Add(this.buttonClose.onClick, OnClickButtonClose);
        EventDelegate.Add(this.buttonHelp.onClick, OnClickButtonHelp);
        EventDelegate.Add(this.buttonPrev.onClick, OnClickButtonPrev);
        EventDelegate.Add(this.buttonNext.onClick, OnClickButtonNext);
        EventDelegate.Add(this.buttonReset.onClick, OnClickButtonReset);
        EventDelegate.Add(this.buttonMileageReset.onClick, OnClickButtonMileageReset);

        EventDelegate.Add(this.reforgeStatItems[0].Button.onClick, OnClickButtonReforgeItem1);
        EventDelegate.Add(this.reforgeStatItems[1].Button.onClick, OnClickButtonReforgeItem2);
        EventDelegate.Add(this.reforgeStatItems[2].Button.onClick, OnClickButtonReforgeItem3);

        EventDelegate.Add(buttonWeaponInfo.onClick, OnClickButtonWeaponInfo);
    }

    private void OnClickButtonClose()
    {
        this.EndPanel();
    }

    private void OnClickButtonHelp()
    {
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.WEAPON_REFORGE_HELP_PANEL);
    }

    private void OnClickButtonWeaponInfo()
    {
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.WEAPON_DETAIL_INFO_PANEL, weaponIdx);
    }

    private void OnClickButtonPrev()
    {
        // Clearing the selection lets the new weapon start unfocused, except when SetStarStats
        // auto-focuses a single row. SetData runs synchronously between the connecting panel
        // calls.
        this.selected = -1;
        this.weaponIdx = this.prevIdx;
        Global.Manager.UI.Panel.ShowSmallConnectingPanel();
        SetData();
        Global.Manager.UI.Panel.EndSmallConnectingPanel();
    }

    private void OnClickButtonNext()
    {
        // Same as the previous-button handler but moves to nextIdx.
        this.selected = -1;
        this.weaponIdx = this.nextIdx;
        Global.Manager.UI.Panel.ShowSmallConnectingPanel();
        SetData();
        Global.Manager.UI.Panel.EndSmallConnectingPanel();
    }

    private void OnClickButtonReset()
    {
        // Without a focused row a popup is shown; with too few stones it returns silently, which
        // matches the block cover drawn by SetBottomGroup.
        if(selected <= -1)
        {
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText("UI_REFORGE_025"));
        }
        else
        {
            if (this.isHoly == false)
            {
                if (Global.Data.User.Assets[App.Enum.ASSET.TIME_STONE].Value < normalResetCost)
                {
                    return;
                }
            }
            else
            {
                if (Global.Data.User.Assets[App.Enum.ASSET.HOLY_STONE].Value < normalResetCost)
                {
                    return;
                }
            }
            ReqResetReforgeWeaponOption();
        }
    }

    private void OnClickButtonMileageReset()
    {
        if (selected <= -1)
        {
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText("UI_REFORGE_025"));
        }
        else
        {
            if (IsEnoughMileage() == false)
            {
                return;
            }
            // The stat list panel receives the weapon, the focused row's apply type and its
            // current stats, and reports a chosen group index back through onResult.
            Action<int> onResult = (int r) => OnReqMileageReset(r);
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.WEAPON_REFORGE_CHANGE_STAT_LIST_PANEL, this.weaponIdx, this.reforgeStatItems[this.selected].ApplyType, this.reforgeStatItems[this.selected].CurStats, onResult);
        }
    }

    private void OnReqMileageReset(int n)
    {
        // Zero or less means nothing was chosen; otherwise the reset is sent with level 1 and the
        // chosen group, and the non-zero group also picks the special star effect on success.
        if(n <= 0)
        {
            return;
        }
        ReqResetReforgeWeaponOption(1, n);
    }

    private void OnClickButtonReforgeItem1()
    {
        SetFocus(0);
    }

    private void OnClickButtonReforgeItem2()
    {
        SetFocus(1);
    }

    private void OnClickButtonReforgeItem3()
    {
        SetFocus(2);
    }

    /// <summary>
    /// Empty rows cannot be focused and leave the current selection as it was; otherwise every row
    /// is unfocused, then the target is toggled on and recorded as selected.
    /// </summary>
    private void SetFocus(int n)
    {
        if(this.reforgeStatItems[n].IsEmpty == true)
        {
            return;
        }
        this.reforgeStatItems.ForEach(i => i.SetUnFocus());
        this.selected = -1;
        this.reforgeStatItems[n].SetFocus();
        this.selected = n;
    }
    #endregion

    #region NET
    /// <summary>
    /// lv and gid stay 0 for a stone reset, while the mileage path passes 1 and the group index.
    /// isAction makes a double click send only one request, and both reply branches clear it.
    /// </summary>
    private void ReqResetReforgeWeaponOption(int lv = 0, int gid = 0)
    {
        if (isAction == 1)
        {
            return;
        }
        isAction = 1;
        // Blanks the focused row while waiting; the SetData in either reply branch refills it.
        this.reforgeStatItems[this.selected].SetBlank();
        Global.Manager.UI.Panel.ShowSmallConnectingPanel();
        TBL.Data.CArms target = Singleton<Table.Manager>.Inst.Reader.Arms[this.weaponIdx];
        App.Net.ResetReforgeWeaponOption.Req p = new App.Net.ResetReforgeWeaponOption.Req();
        p.weaponIdx = this.weaponIdx;
        // characterIdx is sent as the Arms Type plus 1000, and optionIdx is the focused row index.
        p.characterIdx = target.Type + 1000;
        p.optionIdx = this.selected;
        p.resetLevel = lv;
        p.optionGroupIdx = gid;
        Singleton<App.Net.ApiTrans>.Inst.Push(p, (result, reply, reqBase) => {
            if(result == "success")
            {
                // The decoded reply is applied to the user's weapon data before SetData, so the
                // rebuilt rows show the new option.
                App.Net.ResetReforgeWeaponOption.Ack r = NJson.Decode<App.Net.ResetReforgeWeaponOption.Ack>(reply);
                Global.Data.User.WeaponChangeReforgeStatInfo(this.weaponIdx, r);

                // n keeps the row index for the effect that plays after the refresh and the
                // closing of the stat list panel.
                int n = this.selected;
                this.SetData();
                Global.Manager.UI.Panel.RefrashWeapon(this.weaponIdx);

                // 스탯 목록 패널 닫기
                GameObject panel = Global.Manager.UI.Panel.GetPanelEnabled(App.Enum.UI_PANEL.WEAPON_REFORGE_CHANGE_STAT_LIST_PANEL);
                if (panel != null)
                {
                    panel.GetComponent<TSBasePanel>().EndPanel();
                }

                // A stone reset (gid 0) plays the normal stars, and a mileage reset with a
                // non-zero group plays the special ones.
                PlayFx(n, gid == 0);
                isAction = 0;
            }
            else
            {
                // On failure the panel is rebuilt as well, which refills the row blanked before
                // the request, and result is shown as a localized text key.
                this.SetData();
                Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
                isAction = 0;
            }
            // The connecting panel opened before the request is closed after either branch.
            Global.Manager.UI.Panel.EndSmallConnectingPanel();
        });
    }
    #endregion

    #region FX
    /// <summary>
    /// Forwards to the row at index n, which must already have its effect lists filled by Init.
    /// </summary>
    private void PlayFx(int n, bool is_normal)
    {
        this.reforgeStatItems[n].PlayFx(is_normal);
    }
    #endregion
}
