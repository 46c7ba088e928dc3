/*
 * Fills a character detail panel for one unit key with a header (name, grade, portrait, story,
 * skill icon) and up to three lists of pooled stat rows inside a scrolling table. Init picks one
 * of three paths from the unit data. A helper unit shows helper-table text and only party bonus
 * rows. An unowned unit shows table stats and a purchase button gated on progress, and an owned
 * unit shows base, per-unit and party stat lists. Each list builder hides pooled rows, resets the
 * shared row cursor and calls a row helper per stat, which skips values at or below zero, reuses
 * or creates a row, formats it through SetStatItem and advances the cursor.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.BigInt;
using App.Enum;

public class CharacterInfoPanel : TSBasePanel {
	public CharacterInfoPanel() {
	}
	/// <summary>
	/// Name-to-node lookup over every child of mainPanel, built on the first Init only. All header
	/// labels, sprites, title groups and the close button are reached through these string keys, so
	/// a key missing from the hierarchy makes the indexer throw.
	/// </summary>
	private Dictionary<string, App.UI.UnityNode> nodes;
	/// <summary>
	/// Unit key taken from data[0]; it indexes the UI unit data and, depending on the path, the
	/// character, helper, costume and active tables as well as the game stats maps.
	/// </summary>
	private int nowIdx;
	/// <summary>
	/// Table row for the character. On the helper path it is a freshly constructed CCharacter
	/// instead of a table lookup, and SetStatItem and GetStatValue still read its max limits, unit
	/// type and ByteBuffer.
	/// </summary>
	private TBL.Data.CCharacter charTableItem;
	/// <summary>
	/// UI unit for nowIdx; null on the helper path, and SetSheepKnightList and SetGamblerList
	/// reload it from the unit data whenever it is null.
	/// </summary>
	App.UI.Unit currentUnit;

    /// <summary>
    /// Grids for the base, unit and party sections. Each builder repositions its own grid after
    /// setting its rows, and ListTable, which holds the sections, is repositioned after that.
    /// </summary>
    private UIGrid BaseStatGrid;
    private UIGrid UnitStatGrid;
    private UIGrid PartyStatGrid;
    private UITable ListTable;

    /// <summary>
    /// Row pools, one per grid. Rows are only ever added, never destroyed; a rebuild deactivates
    /// all of them and reactivates the ones it needs by index, so a pool's count is the largest
    /// number of rows any earlier fill needed in that section.
    /// </summary>
    private List<GameObject> BaseStatObjects;
    private List<GameObject> UnitStatObjects;
    private List<GameObject> PartyStatObjects;

    /// <summary>
    /// Atlas used for the portrait when no costume is equipped; with a costume the atlas path comes
    /// from the costume table row instead.
    /// </summary>
    private const string bigIconAtlas = "Atlas/Common/Big Icon";
    private const string costumeAtlas = "Atlas/Common/Costume Icon01";

    /// <summary>
    /// Shared write cursor for whichever list is being built. Each section resets it to 0, every
    /// row helper that actually shows a row increments it, and callers pass its current value as
    /// the target index. It starts at 0, grows by one per shown row and pools only grow, so it
    /// never exceeds the pool count, and a newly created row appended to a pool lands exactly at
    /// that index.
    /// </summary>
    private int unitListObejctCount;


    /// <summary>
    /// Binds the panel to the unit in data[0] and fills it. Node lookup, grid references and the
    /// close handler are set up only while nodes is still null, so a reused panel registers the
    /// close handler just once. An unknown unit key ends the panel before base.Init is reached;
    /// otherwise exactly one of the helper, unowned or owned paths runs and base.Init follows it.
    /// </summary>
    public override void Init(UI_PANEL panel, params object[] data) {
        if(nodes == null) {
			this.nodes = Global.Manager.UI.Util.GetAllChild(this.mainPanel.transform);
			BaseStatGrid = nodes["GOBaseStateGrid"].GameObject.GetComponent<UIGrid>();
			UnitStatGrid = nodes["GOStateGrid"].GameObject.GetComponent<UIGrid>();
			PartyStatGrid = nodes["GOPartyStateGrid"].GameObject.GetComponent<UIGrid>();
			ListTable = nodes["GOListTable"].GameObject.GetComponent<UITable>();

			SetButtonEvent();
        }


        // Pools are created once and kept across fills, so rows created for an earlier unit are
        // reused for the next one.
        if (BaseStatObjects == null) {
            BaseStatObjects = new List<GameObject>();
        }
        if (UnitStatObjects == null) {
            UnitStatObjects = new List<GameObject>();
        }
        if (PartyStatObjects == null) {
            PartyStatObjects = new List<GameObject>();
        }

        // data[0] must be a boxed int; a boxed value of any other type makes this unboxing cast
        // throw.
        this.nowIdx = (int)data[0];
        if(Global.Manager.UI.Data.Unit.ContainsKey(nowIdx) == false) {
            this.EndPanel();
            return;
        }

        // Helper status is checked before ownership, and helpers never look up the character
        // table. charTableItem becomes a new empty row and currentUnit is cleared, then only the
        // helper header and the helper party rows are built.
        if(Global.Manager.UI.Data.Unit[nowIdx].isHelper) {
            this.charTableItem = new TBL.Data.CCharacter();
            this.currentUnit = null;
            SetHelperCharacterInfo();
            SetHelperStatList();
            base.Init(panel, data);
            return;
        }

        // Unowned characters get the table-based header, the purchase button state and only the
        // base stat section; owned characters get the full header and all three sections.
        if(Global.Manager.UI.Data.Unit[nowIdx].isHave == false) {
            this.charTableItem = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Character[nowIdx];
            this.currentUnit = Global.Manager.UI.Data.Unit[nowIdx];
            SetNotHaveCharacterInfo();
            SetSaleBtn();
            SetNotHaveCharacterList();
        }
        else{
            this.charTableItem = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Character[nowIdx];
            this.currentUnit = Global.Manager.UI.Data.Unit[nowIdx];
            SetCharacterInfo();
            SetStatList();
        }

        base.Init(panel, data);
    }

    /// <summary>
    /// After the open animation, repositions the outer table and resets the scroll view to its
    /// start. On the helper path this is the only outer-table relayout, since SetHelperStatList
    /// repositions just the party grid.
    /// </summary>
    public override void OpenAniEndEvent() {
        this.ListTable.repositionNow = true;
        this.ListTable.Reposition();
        UIScrollView scrollView = nodes["GOScrollView"].GameObject.GetComponent<UIScrollView>();
        // GetComponent returns a missing component that Unity treats as false when the node has no
        // scroll view, so the reset is then skipped.
        if(scrollView) {
            scrollView.ResetPosition();
        }
    }

    // 캐릭터 정보(소유중)
    void SetCharacterInfo() {        
		// Owned header. Grade and name come from the UI unit. The portrait comes from the costume
		// row when a costume id is set, otherwise from the default big-icon atlas with the table's
		// sale image. The sale button group is hidden at the end because this path never calls
		// SetSaleBtn.
		string gradeText = Global.Manager.UI.Data.Unit[nowIdx].Grade.ToString();
		nodes["LBGrade"].Label.gameObject.SetActive(true);
		nodes["LBGrade"].Label.text = gradeText;
        nodes["LBCharacterName"].Label.text = Global.Manager.UI.Data.Unit[nowIdx].Desc.Name;

		// A costume id of 0 is treated as no costume; the costume marker is shown only when an id
		// is set.
		if(Global.Manager.UI.Data.Unit[nowIdx].Base.Costume != 0) {
			nodes["GOCostumeAlarm"].GameObject.SetActive(true);
            TBL.Data.CCostume costumeTable = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume[Global.Manager.UI.Data.Unit[nowIdx].Base.Costume];
			nodes["SPBigIconCharacter"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(costumeTable.CharacterBigIconPath);
			nodes["SPBigIconCharacter"].Sprite.spriteName = costumeTable.CharacterBigIcon;
		}
		else{
			nodes["GOCostumeAlarm"].GameObject.SetActive(false);
		    nodes["SPBigIconCharacter"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(bigIconAtlas);
			nodes["SPBigIconCharacter"].Sprite.spriteName = charTableItem.SaleImg;
		}

        nodes["SPCharacterIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(nowIdx);

        nodes["LBCharInfoDesc"].Label.text = charTableItem.CharStory;

        List<TBL.Data.CActive> charActives = Core.Utils.Singleton<Table.Manager>.Inst.GenData.Active[nowIdx];
        // Each active entry whose IsSkill is not 0 overwrites the same skill sprite, so the last
        // such entry in the list wins. If none qualify, SPSkillIcon keeps the sprite and atlas
        // left from a previous fill.
        for(int i=0, cnt=charActives.Count; i<cnt; ++i) {
            if(charActives[i].IsSkill == 0) {
                continue;
            }
            nodes["SPSkillIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
            nodes["SPSkillIcon"].Sprite.spriteName = charActives[i].SkillIcon;
        }

        nodes["LBSkillInfoDesc"].Label.text = charTableItem.CharConcept;

        nodes["GOSaleBtnGrp"].GameObject.SetActive(false);
    }

    // 캐릭터 정보(미소유)
    void SetNotHaveCharacterInfo() {
        // Unowned header. Grade is hidden, the name comes from the table row rather than the unit,
        // the portrait always uses the default atlas and sale image, and the costume marker stays
        // off. The sale button group is left for SetSaleBtn, which Init calls next.
        this.nodes["LBGrade"].Label.gameObject.SetActive(false);
        this.nodes["LBCharacterName"].Label.gameObject.SetActive(true);
		nodes["LBCharacterName"].Label.text = charTableItem.Name;
        nodes["GOCostumeAlarm"].GameObject.SetActive(false);
        nodes["SPBigIconCharacter"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(bigIconAtlas);
        nodes["SPBigIconCharacter"].Sprite.spriteName = charTableItem.SaleImg;
        nodes["SPCharacterIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(nowIdx);

        nodes["LBCharInfoDesc"].Label.text = charTableItem.CharStory;

        List<TBL.Data.CActive> charActives = Core.Utils.Singleton<Table.Manager>.Inst.GenData.Active[nowIdx];
        // Same skill icon selection as the owned header: the last active marked as a skill decides
        // the icon.
        for(int i=0, cnt=charActives.Count; i<cnt; ++i) {
            if(charActives[i].IsSkill == 0) {
                continue;
            }
            nodes["SPSkillIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
            nodes["SPSkillIcon"].Sprite.spriteName = charActives[i].SkillIcon;
        }
        nodes["LBSkillInfoDesc"].Label.text = charTableItem.CharConcept;
    }
    // 헬퍼 캐릭터 정보
    void SetHelperCharacterInfo() {
        // Helper header. Grade and name come from the UI unit; story, concept and default portrait
        // come from the helper table. Unlike the owned path, Base is checked for null before the
        // costume is read, and the skill slot shows the character icon from the character icon
        // atlas instead of a skill icon.
        string gradeText = Global.Manager.UI.Data.Unit[nowIdx].Grade.ToString();
        nodes["LBGrade"].Label.gameObject.SetActive(true);
        nodes["LBGrade"].Label.text = gradeText;
        nodes["LBCharacterName"].Label.text = Global.Manager.UI.Data.Unit[nowIdx].Desc.Name;

        TBL.Data.CHelper helperTable = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Helper[nowIdx];
        if(Global.Manager.UI.Data.Unit[nowIdx].Base != null &&
                Global.Manager.UI.Data.Unit[nowIdx].Base.Costume != 0) {
            nodes["GOCostumeAlarm"].GameObject.SetActive(true);
            TBL.Data.CCostume costumeTable = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Costume[Global.Manager.UI.Data.Unit[nowIdx].Base.Costume];
            nodes["SPBigIconCharacter"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(costumeTable.CharacterBigIconPath);
            nodes["SPBigIconCharacter"].Sprite.spriteName = costumeTable.CharacterBigIcon;
        }
        else{
            nodes["GOCostumeAlarm"].GameObject.SetActive(false);
            nodes["SPBigIconCharacter"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(bigIconAtlas);
            nodes["SPBigIconCharacter"].Sprite.spriteName = helperTable.SaleImg;
        }

        nodes["SPCharacterIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(nowIdx);

        nodes["LBCharInfoDesc"].Label.text = helperTable.CharStory;
        nodes["SPSkillIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Character Icon");
        nodes["SPSkillIcon"].Sprite.spriteName =  Global.Manager.UI.Util.GetCharcterIcon(nowIdx);

        nodes["LBSkillInfoDesc"].Label.text = helperTable.CharConcept;

        nodes["GOSaleBtnGrp"].GameObject.SetActive(false);
    }

    // 미소유 - 구입 버튼
    void SetSaleBtn() {
        // Sets up purchase UI for an unowned unit. The terms box starts hidden, and an isSale
        // below 1 hides the whole button group and returns. Otherwise the group is shown and the
        // button works only when both the reborn count and the highest stage reached meet the
        // unit's sale conditions. For example, conditions of 2 reborns and stage 300 with a user
        // at 3 and 250 leave it locked.
        this.nodes["GOBuyTerms"].GameObject.SetActive(false);
        if(Global.Manager.UI.Data.Unit[nowIdx].Desc.isSale < 1) {
            this.nodes["GOSaleBtnGrp"].GameObject.SetActive(false);
            return;
        }

        bool isOk = false;
        // Both conditions use greater-or-equal, so a user exactly at the required reborn count and
        // stage can buy.
        if( Global.Data.User.ScenarioReborn.count >= Global.Manager.UI.Data.Unit[nowIdx].Desc.SaleCondition_Reborn &&
            Global.Data.User.ScenarioMaxLv >= Global.Manager.UI.Data.Unit[nowIdx].Desc.SaleCondition_Stage) {
            isOk = true;
        }
        this.nodes["GOSaleBtnGrp"].GameObject.SetActive(true);

        if(isOk == false) {
            this.nodes["SPCharShopBtnCorver"].GameObject.SetActive(true);
            // Assigning onClick rather than adding replaces any handler from an earlier fill. A
            // locked button therefore drops a shop handler set when this panel last showed a
            // purchasable unit, and the cover sprite and condition text are shown in its place.
            UIEventListener.Get(nodes["GOCharShopBtnGrp"].GameObject).onClick = null;
            this.nodes["GOBuyTerms"].GameObject.SetActive(true);
            this.nodes["LBBuyTermsInfo"].Label.text = currentUnit.Desc.UI_SaleCondition;
        }
        else {
            this.nodes["SPCharShopBtnCorver"].GameObject.SetActive(false);
            // The shop handler is also set by assignment, so repeated fills never stack it.
            UIEventListener.Get(nodes["GOCharShopBtnGrp"].GameObject).onClick = OnClickGoToShop;
        }
    }

    /// <summary>
    /// Closes every sub panel first, then opens the shop panel with 0 and this unit key as its
    /// arguments.
    /// </summary>
    void OnClickGoToShop(GameObject go) {
        Global.Manager.UI.Panel.CloseAllSubPanel();
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, 0, this.nowIdx);
    }

    /// <summary>
    /// Called only from the first Init, so the close handler is registered once; a close node
    /// without a UIButton leaves closing to other means.
    /// </summary>
    void SetButtonEvent() {
        UIButton closeBtn = nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>();
        if(closeBtn) {
            EventDelegate.Add(closeBtn.onClick, ClickCloseBtn);
        }
    }

    // === 버튼 이벤트.

    // 닫기 버튼
    void ClickCloseBtn() {
        // Same exit as the unknown-unit case in Init.
        this.EndPanel();
    }


    //=========
    // 미획득 캐릭터 통합 스텟
    //=========
    void SetNotHaveCharacterList() {
        // Unowned stats. Only the base section title is shown, every pooled row in all three pools
        // is hidden, then the base rows are rebuilt from the table alone (isHave is false there),
        // and the outer table and scroll view are laid out again.
        nodes["GOBaseStateTitleGrp"].GameObject.SetActive(true);
        nodes["GOStateTitleGrp"].GameObject.SetActive(false);
        nodes["GOPartyStateTitleGrp"].GameObject.SetActive(false);

        // Hiding every row in all pools first leaves visible only the rows the builders reactivate
        // below, whatever an earlier unit had shown.
        for(int i = 0; i < BaseStatObjects.Count; i++) {
            BaseStatObjects[i].SetActive(false);
        }
        for(int i = 0; i < UnitStatObjects.Count; i++) {
            UnitStatObjects[i].SetActive(false);
        }        
        for(int i = 0; i < PartyStatObjects.Count; i++) {     
            PartyStatObjects[i].SetActive(false);
        }

        SetBaseStatList();

        ListTable.repositionNow = true;
        ListTable.Reposition();
        UIScrollView scrollView = nodes["GOScrollView"].GameObject.GetComponent<UIScrollView>();
        if(scrollView) {
            scrollView.ResetPosition();
        }
    }

    //=========
    // 획득 캐릭터 통합 스텟
    //=========
    void SetStatList() {
        // Owned stats. Shows all three titles, hides every pooled row, then rebuilds the base,
        // unit and party sections in that order before relaying the outer table. Each section
        // resets the shared cursor itself before writing its rows.
        nodes["GOBaseStateTitleGrp"].GameObject.SetActive(true);
        nodes["GOStateTitleGrp"].GameObject.SetActive(true);
        nodes["GOPartyStateTitleGrp"].GameObject.SetActive(true);

        for(int i = 0; i < BaseStatObjects.Count; i++) {
            BaseStatObjects[i].SetActive(false);
        }
        for(int i = 0; i < UnitStatObjects.Count; i++) {
            UnitStatObjects[i].SetActive(false);
        }        
        for(int i = 0; i < PartyStatObjects.Count; i++) {     
            PartyStatObjects[i].SetActive(false);
        }

        SetBaseStatList();
        SetUnitStatList();
        SetPartyStatList();

        ListTable.repositionNow = true;
        ListTable.Reposition();
        UIScrollView scrollView = nodes["GOScrollView"].GameObject.GetComponent<UIScrollView>();
        if(scrollView) {
            scrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Builds up to nine base rows. Attack, defence and HP come from the table plus the BASE_*
    /// bonus when the unit is owned; for example, table ATK 100 with BASE_ATK 25 shows 125. Crit,
    /// crit power, hit, dodge, attack delay and move speed come straight from the table. Rows at or
    /// below zero are skipped without leaving a gap.
    /// </summary>
    void SetBaseStatList() {
        nodes["GOBaseStateTitleGrp"].GameObject.SetActive(true);        
        TBL.Data.CCharacter charTable = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Character[nowIdx];
        unitListObejctCount = 0;
        float baseAtk = charTable.ATK; 
        float baseDef = charTable.DEF;
        float baseHp = charTable.HP;
        
        // Unowned units skip this block and show bare table values; an owned unit must have an
        // entry in the game stats chars map, which is indexed directly here.
        if(Global.Manager.UI.Data.Unit[nowIdx].isHave) {
            App.Game.GameStats.Result result = Global.Data.User.GetGameStats();
            App.Net.Stats charStat = result.chars[nowIdx].stats;
            baseAtk = charTable.ATK + charStat[STATS.BASE_ATK];
            baseDef = charTable.DEF + charStat[STATS.BASE_DEF];
            baseHp = charTable.HP + charStat[STATS.BASE_HP];
        }

        SetBaseStatListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.BASE_ATK, App.UI.Data.STATS_UNIT_TYPE.CHAR, baseAtk);
        SetBaseStatListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.BASE_DEF, App.UI.Data.STATS_UNIT_TYPE.CHAR, baseDef);
        SetBaseStatListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.BASE_HP, App.UI.Data.STATS_UNIT_TYPE.CHAR, baseHp);

        SetBaseStatListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.CRIT, App.UI.Data.STATS_UNIT_TYPE.CHAR, charTable.CRIT);
        SetBaseStatListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.CPOW, App.UI.Data.STATS_UNIT_TYPE.CHAR, charTable.CPOW);
        SetBaseStatListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.HIT, App.UI.Data.STATS_UNIT_TYPE.CHAR, charTable.HIT);
        SetBaseStatListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.DOD, App.UI.Data.STATS_UNIT_TYPE.CHAR, charTable.DOD);

        // Attack delay passes through SetStatItem's unit max check, so a table delay at or below
        // MaxATTDELAY is shown as the limit with the max suffix.
        SetBaseStatListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.ATTDELAY, App.UI.Data.STATS_UNIT_TYPE.CHAR, charTable.ATTDELAY);
        SetBaseStatListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.MOVSPD, App.UI.Data.STATS_UNIT_TYPE.CHAR, charTable.MOVSPD);

        // The grid is repositioned after all rows are set so hidden and reactivated rows are laid
        // out together.
        BaseStatGrid.repositionNow = true;
        BaseStatGrid.Reposition();
    }

    //전투력 테이블에서 확인할 수 있는 유닛 개인 능력치, UI / 방치 / PVP / 레이드 
    void SetUnitStatList() {
        // Builds the per-unit section for an owned unit from its game stats entry and table row.
        // It shows mode-specific attack, defence and HP bonuses, table values plus bonuses for
        // crit, crit power, hit and dodge, clamped speeds and stage-linked rows from the current
        // battle, plus extra rows for three specific unit keys. It refreshes currentUnit first
        // because the stage-linked calls read its Base.
        nodes["GOStateTitleGrp"].GameObject.SetActive(true);
        App.Game.GameStats.Result result = Global.Data.User.GetGameStats();
        App.Net.Stats charStat = result.chars[nowIdx].stats;
        currentUnit = Global.Manager.UI.Data.Unit[nowIdx];
        unitListObejctCount = 0;     
        
        //total
        TBL.Data.CCharacter charTable = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Character[nowIdx];
        float totalAtk = charTable.ATK + charStat[STATS.BASE_ATK];
        float totalDef = charTable.DEF + charStat[STATS.BASE_DEF];
        float totalHp = charTable.HP + charStat[STATS.BASE_HP];

        //ATK
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.ATK, App.UI.Data.STATS_UNIT_TYPE.CHAR, charStat[STATS.ATK]);
        //DEF
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.DEF, App.UI.Data.STATS_UNIT_TYPE.CHAR, charStat[STATS.DEF]);
        //HP
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.HP, App.UI.Data.STATS_UNIT_TYPE.CHAR, charStat[STATS.HP]);

        //PVP ATK
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.PVP_ATK, App.UI.Data.STATS_UNIT_TYPE.CHAR, charStat[STATS.PVP_ATK]);
        //PVP DEF
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.PVP_DEF, App.UI.Data.STATS_UNIT_TYPE.CHAR, charStat[STATS.PVP_DEF]);
        //PVP HP
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.PVP_HP, App.UI.Data.STATS_UNIT_TYPE.CHAR, charStat[STATS.PVP_HP]);

        //RAID ATK
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.RAID_ATK, App.UI.Data.STATS_UNIT_TYPE.CHAR, charStat[STATS.RAID_ATK]);
        //RAID DEF
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.RAID_DEF, App.UI.Data.STATS_UNIT_TYPE.CHAR, charStat[STATS.RAID_DEF]);
        //RAID HP
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.RAID_HP, App.UI.Data.STATS_UNIT_TYPE.CHAR, charStat[STATS.RAID_HP]);

        // CRIT
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.CRIT, App.UI.Data.STATS_UNIT_TYPE.CHAR, charTable.CRIT + charStat[STATS.CRIT]);
        // CPOW
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.CPOW, App.UI.Data.STATS_UNIT_TYPE.CHAR, charTable.CPOW + charStat[STATS.CPOW]);
     
        //Stage : 스테이지 연계  Key
        float currentCri = Global.Manager.Battle.Now.CRIT(currentUnit.Base, 0);        
        // Stage-linked rows take their label from a UI text format string that SetStatItem fills
        // with the current stage number; like other rows, they vanish when the battle value is 0
        // or less.
        SetPerStageUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.CRIT, App.UI.Data.STATS_UNIT_TYPE.CHAR, currentCri, Global.Manager.UI.Util.UIText("UI_StatName_004_1"));
        //Stage : 스테이지 연계  Key
        float currentCpw = Global.Manager.Battle.Now.CPOW(currentUnit.Base, 0);
        SetPerStageUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.CPOW, App.UI.Data.STATS_UNIT_TYPE.CHAR, currentCpw, Global.Manager.UI.Util.UIText("UI_StatName_005_1"));
      
        // CRI 확률 ( 상대의 치명타 확률 )
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.EVD_CRIT, App.UI.Data.STATS_UNIT_TYPE.CHAR, charStat[STATS.EVD_CRIT]);
        // CRI 데미지 ( 상대의 치명타 피해량 - 나의 방어력 )
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.CPOW_DEF, App.UI.Data.STATS_UNIT_TYPE.CHAR, charStat[STATS.CPOW_DEF]);
        // 명중
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.HIT, App.UI.Data.STATS_UNIT_TYPE.CHAR, charTable.HIT + charStat[STATS.HIT]);
        // 회피
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.DOD, App.UI.Data.STATS_UNIT_TYPE.CHAR, charTable.DOD + charStat[STATS.DOD]);
        // 공격속도
        float charAttSpeed = charTable.ATTDELAY;
        // Attack delay shrinks as the bonus grows and is floored at MaxATTDELAY. A table delay of
        // 2.0 with a 0.25 bonus gives 2.0 / 1.25 = 1.6, and with a MaxATTDELAY of 1.8 the row
        // shows 1.8.
        charAttSpeed /= (1.0f + charStat[STATS.ATTDELAY]);
        if(charAttSpeed < charTable.MaxATTDELAY) {
            charAttSpeed = charTable.MaxATTDELAY;
        }
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.ATTDELAY, App.UI.Data.STATS_UNIT_TYPE.CHAR, charAttSpeed);
        // 이동속도
        float charMoveSpeed = charTable.MOVSPD;
        // Move speed scales up with the bonus and is capped at MaxMOVSPD. A speed of 100 with a
        // 0.5 bonus gives 150, and with a MaxMOVSPD of 140 the row shows 140; SetStatItem then
        // adds the max suffix because the value has reached the cap.
        charMoveSpeed *= (1.0f + charStat[STATS.MOVSPD]);
        if(charMoveSpeed > charTable.MaxMOVSPD) {
            charMoveSpeed = charTable.MaxMOVSPD;
        }
        SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.MOVSPD, App.UI.Data.STATS_UNIT_TYPE.CHAR, charMoveSpeed);

        //Stage : 스테이지 연계  Key
        float currentAttDelay = Global.Manager.Battle.Now.ATTDELAY(currentUnit.Base, 0);
        SetPerStageUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.ATTDELAY, App.UI.Data.STATS_UNIT_TYPE.CHAR, currentAttDelay, Global.Manager.UI.Util.UIText("UI_StatName_008_1"));
        //Stage : 스테이지 연계  Key
        float currentMoveSpeed = Global.Manager.Battle.Now.MOVSPD(currentUnit.Base, 0);
        SetPerStageUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.MOVSPD, App.UI.Data.STATS_UNIT_TYPE.CHAR, currentMoveSpeed, Global.Manager.UI.Util.UIText("UI_StatName_009_1"));

        // Unit key 1007 adds rate and gauge rows, two stage-linked rows from SetSheepKnightList,
        // then min and max move rows. Key 1015 adds rate and time rows plus SetGamblerList, and
        // 1017 adds group-target start stage and cost reduction rows. Any other key adds nothing
        // here.
        if(nowIdx == 1007) {
            // 양 기사(꿀잠 자는 양) 획득확률 ( 스테이지 연계 )
            float currentNightRate = Global.Manager.Battle.Now.SheepNightRate(currentUnit.Base);
            // 양 기사(꿀잠 자는 양) 획득 풀 게이지
            int currentNightGauge = Global.Manager.Battle.Now.SheepNightGauage(currentUnit.Base, 0.0f);

            // The gauge row's type is SHEEP_KNIGHT_GAUGE_UP, so SetStatItem caps it at the
            // GrassValueMax constant and marks it as max.
            SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.SHEEP_KNIGHT_GAUGE_RATE, App.UI.Data.STATS_UNIT_TYPE.CHAR, currentNightRate);
            SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.SHEEP_KNIGHT_GAUGE_UP, App.UI.Data.STATS_UNIT_TYPE.CHAR, currentNightGauge);
          
            // Writes its two rows at the current cursor and advances it, so the move rows that
            // follow land after them.
            SetSheepKnightList();

            // Each move row is parameter 3 or 4 of skill info 100705 plus the floored stat bonus;
            // for example, a parameter of 2 with a bonus of 1.7 gives 2 + 1 = 3.
            SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.SHEEP_KNIGHT_MOVE_MIN, App.UI.Data.STATS_UNIT_TYPE.CHAR, Core.Utils.Singleton<Table.Manager>.Inst.GetSkillInfo(100705).Parameter(3) + UnityEngine.Mathf.FloorToInt(charStat[STATS.SHEEP_KNIGHT_MOVE_MIN]));
            SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.SHEEP_KNIGHT_MOVE_MAX, App.UI.Data.STATS_UNIT_TYPE.CHAR, Core.Utils.Singleton<Table.Manager>.Inst.GetSkillInfo(100705).Parameter(4) + UnityEngine.Mathf.FloorToInt(charStat[STATS.SHEEP_KNIGHT_MOVE_MAX]));
        } else if(nowIdx == 1015) {
            // 갬블러 획득확률 ( 스테이지 연계 )
            float gamblerRate = Global.Manager.Battle.Now.GamblerRate(currentUnit.Base);
            SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.BUSTER_PER, App.UI.Data.STATS_UNIT_TYPE.CHAR, gamblerRate);

            // 갬블러  피버 지속 시간 ( 스테이지 연계 )
            float gamblerTime = Global.Manager.Battle.Now.GamblerTime(currentUnit.Base);
            SetUnitListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.BUSTER_SEC, App.UI.Data.STATS_UNIT_TYPE.CHAR, gamblerTime);

            SetGamblerList();
        }
        else if( nowIdx == 1017 ) {
			// These rows use the GROUP target, so their names come from the group entry of
			// StatsName and the unit-only branches in SetStatItem do not apply.
			SetUnitListObject( unitListObejctCount, STAT_TARGET.GROUP, STATS.START_STAGE_MIN , App.UI.Data.STATS_UNIT_TYPE.CHAR, GameStatUtil.StartStageMin() );
			SetUnitListObject( unitListObejctCount, STAT_TARGET.GROUP, STATS.START_STAGE_MAX , App.UI.Data.STATS_UNIT_TYPE.CHAR, GameStatUtil.StartStageMax() ); 
			SetUnitListObject( unitListObejctCount, STAT_TARGET.GROUP, STATS.FOOD_COST_REDUCTION , App.UI.Data.STATS_UNIT_TYPE.CHAR, charStat[STATS.FOOD_COST_REDUCTION ] ); 
		}

        // Repositions the unit grid once, after the character-specific rows are in place.
        UnitStatGrid.repositionNow = true;
        UnitStatGrid.Reposition();
    }
    
    /// <summary>
    /// 양기사 두번째 스텟
    /// </summary>
    void SetSheepKnightList() {
        // Adds two stage-linked rows without going through SetUnitListObject, so neither is
        // skipped for a zero value. Row 0 shows the rate as a percentage, so 0.25 becomes 25%. Row
        // 1 passes that same rate into the gauge call, so the loop order matters, and adds the max
        // suffix once the gauge reaches GrassValueMax. Pooling and cursor handling match the other
        // row helpers.
        float rate = 0.0f;
        for(int i=0; i<2; ++i) {
            GameObject unitListObj;
            if(UnitStatObjects.Count > unitListObejctCount) {
                unitListObj = UnitStatObjects[unitListObejctCount];
                unitListObj.SetActive(true);
            } else {
                unitListObj = Global.Manager.Resource.LoadUiResource("UI/Character/CharacterInfoStatItem", true);
                UnitStatGrid.AddChild(unitListObj.transform);
                unitListObj.transform.localPosition = Vector3.zero;
                unitListObj.transform.localRotation = Quaternion.identity;
                unitListObj.transform.localScale = Vector3.one;
                UnitStatObjects.Add(unitListObj);
            }

            Transform barNameNode = unitListObj.transform.Find("LBStatName");
            Transform barValueNode = unitListObj.transform.Find("LBStatValue");
            UILabel nameLabel = barNameNode.gameObject.GetComponent<UILabel>();
            UILabel valueLabel = barValueNode.gameObject.GetComponent<UILabel>();

            // Reloads currentUnit when it is null, before its Base is read.
            if(currentUnit == null) {
                currentUnit = Global.Manager.UI.Data.Unit[nowIdx];
            }

            if(i == 0) {
                // Labels are UI text format strings filled with the current stage number.
                nameLabel.text = string.Format(Global.Manager.UI.Util.UIText("UI_StatName_028_1"), Global.Manager.Battle.Now.StageNo);
                rate = Global.Manager.UI.Util.ToZeroIfTooSmall(Global.Manager.Battle.Now.SheepNightRate(currentUnit.Base, true));
                valueLabel.text = (rate * 100.0f).ToString() + "%";
            }
            if(i == 1) {
                nameLabel.text = string.Format(Global.Manager.UI.Util.UIText("UI_StatName_029_1"), Global.Manager.Battle.Now.StageNo);
                int current = Global.Manager.Battle.Now.SheepNightGauage(currentUnit.Base, rate, true);
                float max = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["GrassValueMax"].Value;
                bool bMax = false;
                BigInteger forCurrent = new BigInteger((long)current);
                // The displayed number is always the uncapped current value; reaching the max only
                // adds the suffix.
                if(current >= max) {
                    forCurrent = new BigInteger(max);
                    bMax = true;
                }

                string valueText = current.ToString();
                if(bMax) {
                    valueText = valueText + "(" + Global.Manager.UI.Util.UIText("UI_ETC_067") + ")";
                }
                valueLabel.text = valueText;
            }
            ++unitListObejctCount;
        }
    }
    /// <summary>
    /// 갬블러 두번째 스텟
    /// </summary>
    void SetGamblerList() {
        // Adds the two stage-linked gambler rows, also without the zero filter: a rate row and a
        // duration row whose unit text is appended from UI text.
        float rate = 0.0f;        
        for(int i=0; i<2; ++i) {
            GameObject unitListObj;
            if(UnitStatObjects.Count > unitListObejctCount) {
                unitListObj = UnitStatObjects[unitListObejctCount];
                unitListObj.SetActive(true);
            } else {
                unitListObj = Global.Manager.Resource.LoadUiResource("UI/Character/CharacterInfoStatItem", true);
                UnitStatGrid.AddChild(unitListObj.transform);
                unitListObj.transform.localPosition = Vector3.zero;
                unitListObj.transform.localRotation = Quaternion.identity;
                unitListObj.transform.localScale = Vector3.one;
                UnitStatObjects.Add(unitListObj);
            }

            Transform barNameNode = unitListObj.transform.Find("LBStatName");
            Transform barValueNode = unitListObj.transform.Find("LBStatValue");
            UILabel nameLabel = barNameNode.gameObject.GetComponent<UILabel>();
            UILabel valueLabel = barValueNode.gameObject.GetComponent<UILabel>();

            if(currentUnit == null) {
                currentUnit = Global.Manager.UI.Data.Unit[nowIdx];
            }

            if(i == 0) {
                nameLabel.text = string.Format(Global.Manager.UI.Util.UIText("UI_Stagestat057"), Global.Manager.Battle.Now.StageNo);
                rate = Global.Manager.UI.Util.ToZeroIfTooSmall(Global.Manager.Battle.Now.GamblerRate(currentUnit.Base, true));
                string strRate = string.Empty;

                // Percentages above 1 use ###.###, which writes no leading zero; values up to 1
                // use 0.###, so a rate of 0.004 shows 0.4% rather than .4%. Both formats keep at
                // most three decimals.
                if((rate * 100.0f) > 1.0f)
                    strRate = string.Format("{0:###.###}%", rate * 100.0f);
                else
                    strRate = string.Format("{0:0.###}%", rate * 100.0f);

                valueLabel.text = strRate;
            }
            if(i == 1) {
                nameLabel.text = string.Format(Global.Manager.UI.Util.UIText("UI_Stagestat058"), Global.Manager.Battle.Now.StageNo);
                float val = Global.Manager.Battle.Now.GamblerTime(currentUnit.Base, true);
                string valueText = val.ToString() + Global.Manager.UI.Util.UIText("UI_Character_024");
                valueLabel.text = valueText;
            }

            ++unitListObejctCount;
        }
    }

    /// <summary>
    /// Builds the owned party section from GetStatValue. It shows three UNIT rows for base attack,
    /// defence and HP, group rows for combat, level and offline stats, and price-target rows for
    /// quest, hero, rebirth and offline limits. Each value is a sum over non-unit bonus buckets, so
    /// a stat held by no bucket is 0 and its row is skipped.
    /// </summary>
    void SetPartyStatList() {
        // The counter is reset here, as on the helper path, so party rows start from the first
        // pooled slot.
        unitListObejctCount = 0;
        // 캐릭터 스텟
        SetPartyListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.BASE_ATK, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.BASE_ATK));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.BASE_DEF, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.BASE_DEF));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.UNIT, STATS.BASE_HP, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.BASE_HP));

        // 스텟
        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.ATK, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.ATK));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.DEF, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.DEF));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.HP, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.HP));

        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.PVP_ATK, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.PVP_ATK));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.PVP_DEF, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.PVP_DEF));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.PVP_HP, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.PVP_HP));

        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.CRIT, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.CRIT));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.CPOW, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.CPOW));
        // CRI 확률 ( 상대의 치명타 확률 )
        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.EVD_CRIT, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.EVD_CRIT));
        // CRI 데미지 ( 상대의 치명타 피해량 - 나의 방어력 )
        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.CPOW_DEF, App.UI.Data.STATS_UNIT_TYPE.CHAR, GetStatValue(STATS.CPOW_DEF));

        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.HIT, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.HIT));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.DOD, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.DOD));

        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.ATTDELAY, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.ATTDELAY));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.MOVSPD, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.MOVSPD));

        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.LEVEL_UP, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.LEVEL_UP));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.LEVEL_DOWN, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.LEVEL_DOWN));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.MAX_CHAR_LV, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.MAX_CHAR_LV));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.MOV_SPD_OFFLINE_UP, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.MOV_SPD_OFFLINE_UP));

        SetPartyListObject(unitListObejctCount, STAT_TARGET.PRICE, STATS.QUEST_REWARD, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.QUEST_REWARD));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.PRICE, STATS.QUEST_PRICE, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.QUEST_PRICE));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.PRICE, STATS.HERO_PRICE, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.HERO_PRICE));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.PRICE, STATS.QUEST_TIME, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.QUEST_TIME));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.PRICE, STATS.REBIRTH_REWARD, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.REBIRTH_REWARD));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.PRICE, STATS.OFF_LIMIT, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.OFF_LIMIT));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.PRICE, STATS.SLEEP_KARMA, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.SLEEP_KARMA));

        // Only the party grid is repositioned here; SetStatList relays the outer table after this
        // returns.
        PartyStatGrid.repositionNow = true;
        PartyStatGrid.Reposition();
    }

    /// <summary>
    /// Helper stats. Resets the cursor, hides every pooled row and shows only the party title, then
    /// builds five price rows and a group move speed row from GetStatValue. The outer table is
    /// repositioned in OpenAniEndEvent, not here.
    /// </summary>
    void SetHelperStatList() {
        unitListObejctCount = 0;
        for(int i = 0; i < BaseStatObjects.Count; i++) {
            BaseStatObjects[i].SetActive(false);
        }
        for(int i = 0; i < UnitStatObjects.Count; i++) {
            UnitStatObjects[i].SetActive(false);
        }
        for(int i = 0; i < PartyStatObjects.Count; i++) {
            PartyStatObjects[i].SetActive(false);
        }

        nodes["GOBaseStateTitleGrp"].GameObject.SetActive(false);
        nodes["GOStateTitleGrp"].GameObject.SetActive(false);
        nodes["GOPartyStateTitleGrp"].GameObject.SetActive(true);                

        SetPartyListObject(unitListObejctCount, STAT_TARGET.PRICE, STATS.QUEST_REWARD, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.QUEST_REWARD));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.PRICE, STATS.QUEST_PRICE, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.QUEST_PRICE));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.PRICE, STATS.HERO_PRICE, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.HERO_PRICE));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.PRICE, STATS.QUEST_TIME, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.QUEST_TIME));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.PRICE, STATS.REBIRTH_REWARD, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.REBIRTH_REWARD));
        SetPartyListObject(unitListObejctCount, STAT_TARGET.GROUP, STATS.MOVSPD, App.UI.Data.STATS_UNIT_TYPE.CHAR, this.GetStatValue(STATS.MOVSPD));
        PartyStatGrid.repositionNow = true;
        PartyStatGrid.Reposition();
    }
    /// <summary>
    /// Shows one base row at pool index listCount. A value at or below zero returns before the
    /// cursor moves, so later rows shift up. Otherwise an existing pooled row is reactivated, or a
    /// new stat item is loaded, parented to BaseStatGrid with an identity local transform, filled
    /// and appended. In that branch listCount equals the pool count, so the new row ends up at the
    /// same index.
    /// </summary>
    void SetBaseStatListObject(int listCount, App.Enum.STAT_TARGET target, App.Enum.STATS type, App.UI.Data.STATS_UNIT_TYPE unitType, float value) {
        if(value <= 0.0f) {
            return;
        }

        if(BaseStatObjects.Count > listCount) {
            BaseStatObjects[listCount].SetActive(true);
            SetStatItem(BaseStatObjects[listCount], target, type, unitType, value);
        } else {
            GameObject baseStatObj = Global.Manager.Resource.LoadUiResource("UI/Character/CharacterInfoStatItem", true);
            BaseStatGrid.AddChild(baseStatObj.transform);
            baseStatObj.transform.localPosition = Vector3.zero;
            baseStatObj.transform.localRotation = Quaternion.identity;
            baseStatObj.transform.localScale = Vector3.one;
            SetStatItem(baseStatObj, target, type, unitType, value);
            BaseStatObjects.Add(baseStatObj);
        }

        ++unitListObejctCount;
    }

    /// <summary>
    /// Same pattern as SetBaseStatListObject, using the unit pool and grid.
    /// </summary>
    void SetUnitListObject(int listCount, App.Enum.STAT_TARGET target, App.Enum.STATS type, App.UI.Data.STATS_UNIT_TYPE unitType, float value) {
        if(value <= 0.0f) {
            return;
        }

        if(UnitStatObjects.Count > listCount) {
            UnitStatObjects[listCount].SetActive(true);
            SetStatItem(UnitStatObjects[listCount], target, type, unitType, value);
        } else {
            GameObject baseStatObj = Global.Manager.Resource.LoadUiResource("UI/Character/CharacterInfoStatItem", true);
            UnitStatGrid.AddChild(baseStatObj.transform);
            baseStatObj.transform.localPosition = Vector3.zero;
            baseStatObj.transform.localRotation = Quaternion.identity;
            baseStatObj.transform.localScale = Vector3.one;
            SetStatItem(baseStatObj, target, type, unitType, value);
            UnitStatObjects.Add(baseStatObj);
        }

        ++unitListObejctCount;
    }

    /// <summary>
    /// Like SetUnitListObject, but passes isPerStage and a format string so SetStatItem builds the
    /// label from the current stage number instead of the StatsName table.
    /// </summary>
    void SetPerStageUnitListObject(int listCount, App.Enum.STAT_TARGET target, App.Enum.STATS type, App.UI.Data.STATS_UNIT_TYPE unitType, float value, string statName) {
        if(value <= 0.0f) {
            return;
        }

        if(UnitStatObjects.Count > listCount) {
            UnitStatObjects[listCount].SetActive(true);
            SetStatItem(UnitStatObjects[listCount], target, type, unitType, value, true, statName);
        } else {
            GameObject baseStatObj = Global.Manager.Resource.LoadUiResource("UI/Character/CharacterInfoStatItem", true);
            UnitStatGrid.AddChild(baseStatObj.transform);
            baseStatObj.transform.localPosition = Vector3.zero;
            baseStatObj.transform.localRotation = Quaternion.identity;
            baseStatObj.transform.localScale = Vector3.one;
            SetStatItem(baseStatObj, target, type, unitType, value, true, statName);
            UnitStatObjects.Add(baseStatObj);
        }

        ++unitListObejctCount;
    }

    /// <summary>
    /// Same pattern for the party pool and grid; both the owned party section and the helper
    /// section write through here.
    /// </summary>
    void SetPartyListObject(int listCount, App.Enum.STAT_TARGET target, App.Enum.STATS type, App.UI.Data.STATS_UNIT_TYPE unitType, float value) {
        if(value <= 0.0f) {
            return;
        }

        if(PartyStatObjects.Count > listCount) {
            PartyStatObjects[listCount].SetActive(true);
            SetStatItem(PartyStatObjects[listCount], target, type, unitType, value);
        } else {
            GameObject baseStatObj = Global.Manager.Resource.LoadUiResource("UI/Character/CharacterInfoStatItem", true);
            PartyStatGrid.AddChild(baseStatObj.transform);
            baseStatObj.transform.localPosition = Vector3.zero;
            baseStatObj.transform.localRotation = Quaternion.identity;
            baseStatObj.transform.localScale = Vector3.one;
            SetStatItem(baseStatObj, target, type, unitType, value);
            PartyStatObjects.Add(baseStatObj);
        }

        ++unitListObejctCount;
    }

    /// <summary>
    /// Sums one stat across the user's bonus sources for this unit: passive, weapon collection for
    /// the table's unit type, costume and pet buckets, each keyed by stat target. Buckets under the
    /// UNIT target are skipped, so only group and price bonuses count. For example, GROUP ATK of
    /// 0.1 in passives and 0.05 in costumes gives 0.15. The method returns 0 when the game stats
    /// have no entry for the unit.
    /// </summary>
    private float GetStatValue(App.Enum.STATS stat) {
        float accumValue = 0.0f;

        // A zero result hides every party row that depends on it, since the row helpers skip
        // values at or below zero.
        if( !Global.Data.User.GetGameStats().chars.ContainsKey(nowIdx) ) {
            return 0.0f;
        }

        if(Global.Data.User.GetGameStats().chars.ContainsKey(nowIdx)){
            foreach(var kv in Global.Data.User.GetGameStats().chars[nowIdx].passive) {
                if(kv.Key == App.Enum.STAT_TARGET.UNIT) {
                    continue;
                }
                App.Net.Stats bonus = kv.Value;
                if(bonus.ContainsKey(stat)){
                    accumValue += bonus[stat];
                }
            }
        }

        // Weapon bonuses are read only when the table row has a ByteBuffer; on the helper path
        // this check sees the freshly constructed row.
        if(charTableItem.ByteBuffer != null){
            int weapon = charTableItem.UnitType;
            if(Global.Data.User.GetGameStats().weaponMap.ContainsKey(weapon)){
                foreach(var kv in Global.Data.User.GetGameStats().weaponMap[weapon].collection){
                    if(kv.Key == App.Enum.STAT_TARGET.UNIT) {
                        continue;
                    }
                    App.Net.Stats bonus = kv.Value;
                    if(bonus.ContainsKey(stat)){
                        accumValue += bonus[stat];
                    }
                }
            }
        }
        

        if(Global.Data.User.GetGameStats().costume.ContainsKey(nowIdx)){
            foreach(var kv in Global.Data.User.GetGameStats().costume[nowIdx]){
                if(kv.Key == App.Enum.STAT_TARGET.UNIT) {
                    continue;
                }
                App.Net.Stats bonus = kv.Value;
                if(bonus.ContainsKey(stat)){
                    accumValue += bonus[stat];
                }
            }
        }

        // Pets are merged last and through AccumPetStatValue instead of plain addition, so their
        // rule is applied to the total already gathered from the other sources.
        if(Global.Data.User.GetGameStats().pets.ContainsKey(nowIdx)) {
            foreach(var kv in Global.Data.User.GetGameStats().pets[nowIdx]) {
                if(kv.Key == App.Enum.STAT_TARGET.UNIT) {
                    continue;
                }

                App.Net.Stats bonus = kv.Value;
                if(bonus.ContainsKey(stat)) {
                    accumValue = App.Game.GameStats.AccumPetStatValue(stat, accumValue, bonus[stat]);
                }
            }
        }

        return accumValue;
     }

    /// <summary>
    /// Fills one stat row's name and value labels. The name is either statNameST formatted with the
    /// stage number or the UI text for the StatsName entry of target and type. The value becomes a
    /// BigInteger, is clamped for attack delay, move speed and the gauge, is formatted by
    /// GetStatsString and gets the max suffix when clamped. The row must have LBStatName and
    /// LBStatValue children carrying UILabel components.
    /// </summary>
    void SetStatItem(GameObject item, App.Enum.STAT_TARGET target, App.Enum.STATS type, App.UI.Data.STATS_UNIT_TYPE unitType, float value, bool isPerStage = false, string statNameST = "") {

        Transform barNameNode = item.transform.Find("LBStatName");
        Transform barValueNode = item.transform.Find("LBStatValue");
        UILabel nameLabel = barNameNode.gameObject.GetComponent<UILabel>();
        UILabel valueLabel = barValueNode.gameObject.GetComponent<UILabel>();

        string statName = string.Empty;
        if(isPerStage) {
            statName = string.Format(statNameST, Global.Manager.Battle.Now.StageNo);
        } else {
            statName = Global.Manager.UI.Util.UIText(Global.Manager.UI.Data.StatsName[target][type]);
        }
        nameLabel.text = statName;

        bool isMax = false;
        BigInteger bigValue = new BigInteger(value);
        // Only the UNIT target clamps attack delay and move speed, against the limits in
        // charTableItem; the gauge check applies to any target. Clamping replaces the shown value
        // with the limit, so a delay of 1.6 against a limit of 1.8 shows 1.8 with the max suffix.
        switch(type) {
            case STATS.ATTDELAY:
                if(target != STAT_TARGET.UNIT) {
                    break;
                }
                if(value <= charTableItem.MaxATTDELAY) {
                    bigValue = new BigInteger(charTableItem.MaxATTDELAY);
                    isMax = true;
                }
                break;
            case STATS.MOVSPD:
                if(target != STAT_TARGET.UNIT) {
                    break;
                }
                if(value >= charTableItem.MaxMOVSPD) {
                    bigValue = new BigInteger(charTableItem.MaxMOVSPD);
                    isMax = true;
                }
                break;
            case STATS.SHEEP_KNIGHT_GAUGE_UP:
                float vmax = Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["GrassValueMax"].Value;
                if(value >= vmax) {
                    bigValue = new BigInteger(vmax);
                    isMax = true;
                }
                break;
        }

        string valueText = string.Empty;

        // For UNIT rows, HP, ATK, DEF and BUSTER_PER pass true as the last GetStatsString
        // argument; every other unit stat and every group or price row passes false.
        if(target == STAT_TARGET.UNIT) {
            switch(type) {
                case STATS.HP:
                case STATS.ATK:
                case STATS.DEF:
                case STATS.BUSTER_PER:
                    valueText = Global.Manager.UI.Data.GetStatsString(target, type, unitType, bigValue, true);
                    break;
                default:
                    valueText = Global.Manager.UI.Data.GetStatsString(target, type, unitType, bigValue, false);
                    break;
            }
        } else {
            valueText = Global.Manager.UI.Data.GetStatsString(target, type, unitType, bigValue, false);
        }

        // The max suffix is the UI_ETC_067 text in parentheses after the formatted value, the same
        // form SetSheepKnightList uses for its gauge row.
        if(isMax) {
            valueText = valueText + "(" + Global.Manager.UI.Util.UIText("UI_ETC_067") + ")";
        }

        valueLabel.text = valueText;
    }
}
