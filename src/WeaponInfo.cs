/*
 * Drives a weapon detail view under a root GameObject. Init stores the character, the weapon and
 * the helper flag. Refresh then redraws deck markers, the stat list, title, icon, enchant
 * controls, equip mark and holy character icon for curWeaponIdx, reading table rows from
 * Table.Manager's Reader and player data from Manager.UI.Data. The stat list is rebuilt on every
 * refresh by despawning pooled WeaponStatsListItem rows and spawning new ones under a lazily
 * cached grid. The enchant area chooses which button group to show from level, material count and
 * stone asset, and each click handler opens another panel with charIdx and curWeaponIdx. Children
 * are found by hierarchy path strings on each call, so the prefab's names must match them.
 */
using App;
using App.Enum;
using App.UI;
using Core;
using Core.BigInt;
using Core.Utils;
using static Global;
using System;
using System.Collections.Generic;
using System.Linq;
using TBL;
using TBL.Data;
using UnityEngine;

/// <summary>
/// A plain class rather than a component. Init must run before Refresh or RefreshForceCurrent,
/// because every drawing step reads charIdx and curWeaponIdx, which only Init sets.
/// </summary>
internal class WeaponInfo
{
	/// <summary>
	/// Root of the view. Every group is found below it by path.
	/// </summary>
	public GameObject parent;

	/// <summary>
	/// The weapon every drawing step and click handler reads. It is set only in Init, not by
	/// Refresh's argument.
	/// </summary>
	private int curWeaponIdx;
	private int charIdx;
	/// <summary>
	/// Last loaded icon atlas. It is kept so the pool is asked again only when the weapon's
	/// AtlasName differs.
	/// </summary>
	private UIAtlas atlas;
	/// <summary>
	/// Selects the helper layout: holy stats split into two sections, and the holy character icon
	/// group shown.
	/// </summary>
	private bool isHelper;

	/// <summary>
	/// Found on first use and then reused.
	/// </summary>
	private UIGrid deckGrid;
	private UIGrid statsListGrid;
	/// <summary>
	/// Name-to-node map of every child under parent. It is built once on the first SetHolyCharIcon
	/// call.
	/// </summary>
	private Dictionary<string, UnityNode> nodesHolyGrp;

	/// <summary>
	/// Rows spawned for the current stat list. They are despawned at the start of the next
	/// SetWeaponInfo or by SetEmptyInfo(true).
	/// </summary>
	private List<WeaponStatsListItem> weaponStatsListItems = new List<WeaponStatsListItem>();
	/// <summary>
	/// Both particle lists are filled once from their FxList children and then only started or
	/// stopped.
	/// </summary>
	private List<ParticleSystem> starFxList = new List<ParticleSystem>();
	private List<ParticleSystem> starCircleFxList = new List<ParticleSystem>();

	public WeaponInfo(GameObject parent)
	{
		this.parent = parent;
	}

	public void DisActive()
	{
		parent.SetActive(false);
	}

	public void OnActive()
	{
		parent.SetActive(true);
	}

	public void Init(int charIdx, int weaponIdx, bool isHelper = false)
	{
		// The empty view is used only when all three hold: no owned weapon entry, helper mode, and
		// index 0. In that case the fields keep their previous values and nothing is refreshed.
		if (!Manager.UI.Data.Weapon.ContainsKey(weaponIdx) && isHelper == true && weaponIdx == 0)
		{
			SetEmptyInfo(true);
			return;
		}

		// Re-shows the groups an earlier empty call may have hidden, before Refresh fills them.
		SetEmptyInfo(false);
		this.isHelper = isHelper;

		parent.SetActive(true);
		this.charIdx = charIdx;
		curWeaponIdx = weaponIdx;
		// Forced, so the index check in Refresh cannot skip the first draw.
		Refresh(weaponIdx, true);
	}

	public void Refresh(int weaponIdx, bool isForce)
	{
		// Lets callers broadcast a change for any weapon. An unforced call for a different index
		// returns. Every step below uses curWeaponIdx, not the argument: with curWeaponIdx 3,
		// Refresh(7, false) does nothing and Refresh(7, true) redraws weapon 3.
		if (weaponIdx != curWeaponIdx && isForce == false) return;

		ToggleDeckIcons(curWeaponIdx);

		SetWeaponInfo(curWeaponIdx);
		SetWeaponTitle(curWeaponIdx);
		SetWeaponIcon(curWeaponIdx);
		SetEnchantGrp(curWeaponIdx);
		SetEquipMarkGrp();
		SetHolyCharIcon();
	}

	public void RefreshForceCurrent()
	{
		// Skips the redraw while the view is hidden.
		if (parent.gameObject.activeSelf)
		{
			Refresh(curWeaponIdx, true);
		}
	}

	public void UpdateAsset()
	{
		// Redraws only the enchant area, whose choice of button group depends on the stone asset
		// amount.
		SetEnchantGrp(curWeaponIdx);
	}

	private void SetWeaponTitle(int weaponIdx)
	{
		Transform tNameGrp = parent.transform.Find("Info").Find("NameGrp");
		UISprite spBg = tNameGrp.Find("Bg").GetComponent<UISprite>();
		UISprite spIcon = tNameGrp.Find("Icon").GetComponent<UISprite>();
		UILabel lbName = tNameGrp.Find("NameLabelGrp/Label").GetComponent<UILabel>();
		UILabel lbGrade = tNameGrp.Find("GradeLabelGrp/Label").GetComponent<UILabel>();

		// Grade picks both sprite names in two-digit form, so grade 5 gives "weapon_grade_05" and
		// "text_bg_05". GradeInfo[grade] supplies the grade's text key and color.
		int grade = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].Grade;

		spIcon.spriteName = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str("weapon_grade_"), grade.ToString("00")));
		spBg.spriteName = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str("text_bg_"), grade.ToString("00")));

		lbName.text = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].Name;
		lbGrade.text = Manager.UI.Util.UIText(Manager.UI.Data.GradeInfo[grade].text);
		lbGrade.color = Manager.UI.Data.GradeInfo[grade].gradeName;
	}

	private void SetWeaponIcon(int weaponIdx)
	{
		Transform tWeaponInfo = parent.transform.Find("WeaponInfo");

		int weaponGrade = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].Grade;

		UISprite spFront = tWeaponInfo.Find("EffectGrp").Find("Front").GetComponent<UISprite>();
		UISprite spBack = tWeaponInfo.Find("EffectGrp").Find("Back").GetComponent<UISprite>();
		UISprite spIcon = tWeaponInfo.Find("Panel/Icon").GetComponent<UISprite>();
		UILabel lbLevel = tWeaponInfo.Find("LevelLabelGrp/Label").GetComponent<UILabel>();
		GameObject goMax = tWeaponInfo.Find("LBMax").gameObject;

		CArms rowData = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];
		WeaponItem weaponItem = Manager.UI.Data.Weapon.items[weaponIdx];

		// The atlas is fetched from AtlasPool only when none is cached or its name differs from
		// the row's AtlasName. The icon's scale from InfoIconSize is applied in that same branch.
		if (atlas == null || (atlas != null && atlas.name != Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].AtlasName))
		{
			atlas = Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].AtlasName);
			spIcon.transform.localScale = new Vector3(rowData.InfoIconSize, rowData.InfoIconSize, 0f);
		}
		spIcon.atlas = atlas;
		spIcon.spriteName = rowData.ArmIcon;

		spFront.color = Manager.UI.Data.GradeInfo[weaponGrade].inCir;
		spBack.color = Manager.UI.Data.GradeInfo[weaponGrade].outCir;

		// At max level the numeric level label gives way to the Max marker.
		if (weaponItem.IsMaxLv() == true)
		{
			tWeaponInfo.Find("LevelLabelGrp").gameObject.SetActive(false);
			goMax.SetActive(true);
		}
		else
		{
			tWeaponInfo.Find("LevelLabelGrp").gameObject.SetActive(true);
			lbLevel.text = Manager.UI.Data.Weapon.items[weaponIdx].Base.Level.ToString();
			goMax.SetActive(false);
		}

		// The badges, season icon and circle effects are all placed under the same WeaponInfo
		// transform.
		SetWeaponTransInfo(tWeaponInfo, weaponIdx);
		SetWeaponReforgeInfo(tWeaponInfo, weaponIdx);
		SetHolySeasonInfo(tWeaponInfo);
		SetReforgeCircleFx(tWeaponInfo, weaponIdx);
	}

	// 전설무기 시즌
	private void SetHolySeasonInfo(Transform t)
	{
		// Reads curWeaponIdx rather than the passed transform's weapon. The icon shows only for
		// the HOLY grade, and its sprite name appends HolySeason, so season 2 gives
		// "Icon_HolyS02".
		var sp = t.Find("GOHolySeasonGrp/SPSeasonIcon").GetComponent<UISprite>();

		var data = Singleton<Table.Manager>.Inst.Reader.Arms[curWeaponIdx];
		sp.gameObject.SetActive(data.Grade == (int)LEGENDARY_WEAPON.HOLY);
		
		if (sp.gameObject.activeSelf == true)
		{
			sp.spriteName = "Icon_HolyS0" + data.HolySeason;
		}
	}

	private void SetHolyCharIcon()
	{
		// Built once. Children added under parent later are not in the map.
		if (nodesHolyGrp == null)
			nodesHolyGrp = Manager.UI.Util.GetAllChild(parent.transform);

		// Outside helper mode, or for an index with no Arms row, the character group is hidden and
		// nothing else is set.
		if (!isHelper)
		{
			nodesHolyGrp["GOHolyCharacterGrp"].GameObject.SetActive(false);
			return;
		}

		// 무기나, 캐릭터가 없는 경우는 이쪽 직업을 안쓰는게 맞는듯
        if (!Singleton<Table.Manager>.Inst.Reader.Arms.ContainsKey(curWeaponIdx))
        {
        	nodesHolyGrp["GOHolyCharacterGrp"].GameObject.SetActive(false);
			return;
        }

        nodesHolyGrp["GOHolyCharacterGrp"].GameObject.SetActive(true);
        var unitType = Singleton<Table.Manager>.Inst.Reader.Arms[curWeaponIdx].Type;
        CCharacter matchedCharacter = new CCharacter(), rowCharacter;
        // Scans every Character row without breaking, so when several rows share the weapon's
        // Type, the last one enumerated wins.
        foreach (var row in Singleton<Table.Manager>.Inst.Reader.Character)
        {
            rowCharacter = row.Value;
            if (rowCharacter.UnitType == unitType)
            {
                matchedCharacter = row.Value;
            }
        }

    	// When the chosen character's ID is 0, returns with the group left visible and its sprites
    	// unchanged from the previous draw.
    	if (matchedCharacter.ID == 0) return;
    	
        nodesHolyGrp["SPHolyCharacter"].Sprite.spriteName = matchedCharacter.CharacterIcon;
        nodesHolyGrp["SPHolyCharacterShadow"].Sprite.spriteName = matchedCharacter.CharacterIcon;
	}

	private void ToggleDeckIcons(int weaponIdx)
	{
		// The grid is looked up once and reused by later refreshes.
		if (null == deckGrid)
		{
			deckGrid = parent.transform.Find("WeaponInfo/EquipSetGrp/Grid").GetComponent<UIGrid>();
		}

		// A 1-based counter pairs the enum values, in Enum.GetValues order, with children SetGrp1,
		// SetGrp2 and so on, regardless of each enum's numeric value. Slots with no matching child
		// are skipped.
		int i = 1;
		foreach (DECK_SLOT e in Enum.GetValues(typeof(DECK_SLOT)))
		{
			bool active = WeaponUtil.IsEquippedDeck((int)e, weaponIdx);

			Transform t = deckGrid.transform.Find("SetGrp" + i);
			if (t != null)
			{
				t.gameObject.SetActive(active);
			}

			i++;
		}

		// Re-lays out the grid after the visibility changes.
		deckGrid.Reposition();
	}

	private void SetWeaponInfo(int weaponIdx)
	{
		// Old rows go back to the pool first, so repeated refreshes do not pile rows up under the
		// grid.
		weaponStatsListItems.ForEach(statsItem =>
		{
			SimplePool.Despawn(statsItem.gameObject);
		});
		weaponStatsListItems.Clear();

		// Must be cached before any row is spawned, because CreateWeaponStatsListItem parents each
		// row to this grid.
		if (null == statsListGrid)
		{
			statsListGrid = parent.transform.Find("StatsList/ScrollView/Grid").GetComponent<UIGrid>();
		}

		// Helper layout: a UI_Arm_04 section of equip holy stats, then a UI_Arm_12 section of
		// watch holy stats drawn with the level lock marking. It returns after its own Reposition.
		if (isHelper == true)
		{
			int wpLevel = Manager.UI.Data.Weapon.items[weaponIdx].Base.Level;
			int wpGrade = Manager.UI.Data.Weapon.items[weaponIdx].Base.Grade;
			int wpReforge = Manager.UI.Data.Weapon.items[weaponIdx].Base.ReforgeCount;

			SetCategoryTitle("UI_Arm_04");

			// 홀리 up 스텟
			StatsList equipHolyStats = new StatsList();
	        // 홀리 watch 스탯
	        StatsList watchHolyStats = new StatsList();
	        // Splits the weapon's holy stats into the two lists passed by ref.
	        Manager.UI.Util.SeparateHolyStat(weaponIdx, ref equipHolyStats, ref watchHolyStats);
	
	        SetStatList(equipHolyStats, wpLevel, wpGrade, wpReforge, false);

	        SetCategoryTitle("UI_Arm_12");

	        SetStatList(watchHolyStats, wpLevel, wpGrade, wpReforge, true);

	        statsListGrid.Reposition();
			return;
		}

		// Craft weapons show only a UI_REFORGE_028 title and a material gain row. Other weapons
		// show EQUIP stats under UI_Arm_03, then HAVE stats under UI_Arm_04. Rows appear in call
		// order, since each is appended as the last sibling.
		var isCraftWeapon = WeaponUtil.IsCraftWeapon(weaponIdx);
		if (isCraftWeapon)
		{
			SetCategoryTitle("UI_REFORGE_028"); //조각 획득
			SetCraftStatList(weaponIdx);
		}
		else
		{
			int level = Manager.UI.Data.Weapon.items[weaponIdx].Base.Level;
			int grade = Manager.UI.Data.Weapon.items[weaponIdx].Base.Grade;
			int reforgeCount = Manager.UI.Data.Weapon.items[weaponIdx].Base.ReforgeCount;

			SetCategoryTitle("UI_Arm_03");

			StatsList statsList = Manager.UI.Data.Weapon.items[weaponIdx].Base.GetStatList(WEAPON_APPLY.EQUIP);
			SetStatList(statsList, level, grade, reforgeCount);

			SetCategoryTitle("UI_Arm_04");

			StatsList plusStatsList = Manager.UI.Data.Weapon.items[weaponIdx].Base.GetStatList(WEAPON_APPLY.HAVE);
			SetStatList(plusStatsList, level, grade, reforgeCount);
		}

		statsListGrid.Reposition();
	}

	private void SetEnchantGrp(int weaponIdx)
	{
		// Resets to the standard enchant group. Only the myth branch below hides it again and
		// shows the gain group instead.
		parent.transform.Find("MythWeaponGainGrp").gameObject.SetActive(false);
		parent.transform.Find("WeaponEnchantGrp").gameObject.SetActive(true);

		WeaponItem wp = Manager.UI.Data.Weapon.items[weaponIdx];
		int count = wp.Base.Count;

		// True when the weapon is at max level and max transmission grade and its ReforgeCount is
		// below CONST Reforge_Count_Max. For example, a count of 2 against a maximum of 5 gives
		// true. It reaches the star-reforge button as its isMaxLv argument.
		bool isMaxReforgeCount = wp.IsMaxLv() && wp.IsMaxTransGrade() && wp.Base.ReforgeCount < (int)Singleton<Table.Manager>.Inst.Reader.CONST["Reforge_Count_Max"].Value;

		if (wp.IsMaxLv())
		{
			// Passing 0 as the need shows "count/-" with a full bar.
			SetLackWeaponEnchantBtn(count, 0, isMaxReforgeCount, wp.Base.ReforgeCount >= 1);
		}
		else
		{
			int needCnt = wp.GetLevelUpItemCount();
			int needStone = wp.GetLevelUpCost();

			// Materials are checked before stones, so a weapon lacking both shows a material lack
			// state.
			if (count < needCnt)
			{	//재료 부족
				if (WeaponUtil.IsMythArms(weaponIdx))
				{	//열망의무기 획득버튼 표시
					SetLackMythWeaponBtn(weaponIdx, count, needCnt, isMaxReforgeCount, wp.Base.ReforgeCount >= 1);
				}
				else if (wp.Desc.Grade == (int)LEGENDARY_WEAPON.HOLY || wp.Desc.RealGrade == (int)LEGENDARY_WEAPON.DESIRE)
				{
					var itemData = GetWeaponBuyInfo();
					var isBuyToSmith = (itemData.Equals(default(CArmsShop)) || itemData.Index == 0 || itemData.ShopType != (int)ARMS_SHOP_TYPE.SMITH);

					if (isBuyToSmith)
					{
						SetLackWeaponEnchantBtn(count, needCnt, isMaxReforgeCount, wp.Base.ReforgeCount >= 1);
					}
					else
					{
						SetLackWeaponBuyBtn(count, needCnt, isMaxReforgeCount, wp.Base.ReforgeCount >= 1);
					}
				}
				else
				{
					SetLackWeaponEnchantBtn(count, needCnt, isMaxReforgeCount, wp.Base.ReforgeCount >= 1);
				}
			}
			else if (Global.Data.User.Assets[ASSET.STONE].Value < needStone)
			{	//조각석 부족
				SetStoneLackEnchantBtn(weaponIdx, count, needCnt, wp.Base.ReforgeCount >= 1);
			}
			else
			{	//강화가능
				SetEnchartBtn(weaponIdx, count, needCnt, wp.Base.ReforgeCount >= 1);
			}
		}
	}

	private void SetEquipMarkGrp()
	{
		Transform t = parent.transform.Find("WeaponInfo").Find("EquipLabel");

		// The equip mark shows when the character's equipped weapon index equals the one
		// displayed.
		if (Manager.UI.Data.Unit[charIdx].Base.Weapon == curWeaponIdx)
		{
			t.gameObject.SetActive(true);
		}
		else
		{
			t.gameObject.SetActive(false);
		}
	}

	//재료부족(무기강화부족)
	private void SetLackWeaponEnchantBtn(int count, int needCnt, bool isMaxLv = false, bool isReforged = false)
	{
		//제작무기
		bool isCraftWeapon = WeaponUtil.IsCraftWeapon(curWeaponIdx);

		// Shows LackGrp and hides the enchant and stone groups. For craft weapons it hides LackGrp
		// too and returns before BuyGrp is hidden.
		Transform tWeaponEnchantGrp = parent.transform.Find("WeaponEnchantGrp");
		Transform tEnchantGrp = tWeaponEnchantGrp.Find("EnchantGrp");
		Transform tLackGrp = tWeaponEnchantGrp.Find("LackGrp");
		Transform tStonLackGrp = tWeaponEnchantGrp.Find("StonLackGrp");
		Transform tProcessGrp = tLackGrp.Find("ProcessGrp");
		Transform tEnchantBtnGrp = tEnchantGrp.Find("EnchantBtnGrp");
		UILabel lbProcessLabel = tProcessGrp.Find("Label").GetComponent<UILabel>();
		Transform tFront = tProcessGrp.Find("Front");

		//강화버튼 off, 강화불가능 on
		tEnchantGrp.gameObject.SetActive(false);
		tStonLackGrp.gameObject.SetActive(false);
		tLackGrp.gameObject.SetActive(true);

		if (isCraftWeapon)
		{
			tLackGrp.gameObject.SetActive(false);
			return;
		}

		Transform tWeaponBuyGrp = parent.transform.Find("BuyGrp");
		tWeaponBuyGrp.gameObject.SetActive(false);

		// A need of 0, as passed at max level, is shown as "-".
		string needCntStr = needCnt == 0 ? "-" : needCnt.ToString();
		lbProcessLabel.text = string.Format("{0}/{1}", count, needCntStr);

		// front 사이즈
		float width = (float)count / (float)needCnt;
		// Fill ratio clamped to 1. For example, count 3 with need 4 gives 0.75, and count 6 gives
		// 1.5, which becomes 1.
		width = width > 1f ? 1f : width;
		// With a need of 0, a positive count divides to infinity, which the clamp above turns into
		// 1. A count of 0 gives NaN, which this line turns into 1.
		if (Single.IsNaN(width)) width = 1f; // 0으로 나누면 NaN
		tFront.localScale = new Vector3(width, 1f, 0f);

		// 강화버튼
		UIEventListener.Get(tEnchantBtnGrp.gameObject).onClick = null;

		// 별 강화 버튼
		SetButtonReforgeState(tLackGrp, isMaxLv);
		// In this group the enchant button's handler is cleared. Only the star-reforge and
		// star-reset buttons are set up.
		SetButtonChangeReforgeState(tLackGrp, isReforged);
	}

	//재료부족(무기강화부족) - 조각석 버튼용
	private void SetLackWeaponBuyBtn(int count, int needCnt, bool isMaxLv = false, bool isReforged = false)
	{
		//제작무기
		bool isCraftWeapon = WeaponUtil.IsCraftWeapon(curWeaponIdx);

		// Hides all three groups inside WeaponEnchantGrp and shows BuyGrp in their place. No
		// star-reforge button is set up here, only the reset button on BuyGrp.
		Transform tWeaponEnchantGrp = parent.transform.Find("WeaponEnchantGrp");
		Transform tEnchantGrp = tWeaponEnchantGrp.Find("EnchantGrp");
		Transform tLackGrp = tWeaponEnchantGrp.Find("LackGrp");
		Transform tStonLackGrp = tWeaponEnchantGrp.Find("StonLackGrp");

		tEnchantGrp.gameObject.SetActive(false);
		tStonLackGrp.gameObject.SetActive(false);
		tLackGrp.gameObject.SetActive(false);

		Transform tWeaponBuyGrp = parent.transform.Find("BuyGrp");
		Transform tProcessGrp = tWeaponBuyGrp.Find("ProcessGrp");
		Transform tBtnBuyEnchant = tWeaponBuyGrp.Find("BtnBuy");

		if (isCraftWeapon)
		{
			tWeaponBuyGrp.gameObject.SetActive(false);
			return;
		}

		//무기 뽑기 버튼 on
		tWeaponBuyGrp.gameObject.SetActive(true);

		UILabel lbProcessLabel = tProcessGrp.Find("Label").GetComponent<UILabel>();
		Transform tFront = tProcessGrp.Find("BgGrp/Front");

		string needCntStr = needCnt == 0 ? "-" : needCnt.ToString();
		lbProcessLabel.text = string.Format("{0}/{1}", count, needCntStr);
		
		// front 사이즈
		float width = (float)count / (float)needCnt;
		width = width > 1f ? 1f : width;
		if (Single.IsNaN(width)) width = 1f; // 0으로 나누면 NaN
		tFront.localScale = new Vector3(width, 1f, 0f);

		// 조각석 버튼 - 고정용 긴 버튼
		tBtnBuyEnchant.gameObject.GetComponent<UIButton>().onClick.Clear();
		// Clearing before adding keeps repeated refreshes from stacking duplicate buy handlers.
		EventDelegate.Add(tBtnBuyEnchant.gameObject.GetComponent<UIButton>().onClick, OnClickWeaponBuyBtn);

		// 여긴 강화버튼이 무기뽑기 버튼 이동됨
		// 별 초기화 버튼
		SetButtonChangeReforgeState(tWeaponBuyGrp, isReforged);
	}

	//재료있음(조각석부족)
	private void SetStoneLackEnchantBtn(int weaponIdx, int count, int needCnt, bool isReforged = false)
	{
		//제작무기
		bool isCraftWeapon = WeaponUtil.IsCraftWeapon(weaponIdx);

		// Materials are enough, so the bar is drawn full and the button shows the stone cost. Its
		// click still opens the upgrade panel.
		Transform tWeaponEnchantGrp = parent.transform.Find("WeaponEnchantGrp");
		Transform tEnchantGrp = tWeaponEnchantGrp.Find("EnchantGrp");
		Transform tStonLackGrp = tWeaponEnchantGrp.Find("StonLackGrp");
		Transform tLackGrp = tWeaponEnchantGrp.Find("LackGrp");

		Transform tWeaponBuyGrp = parent.transform.Find("BuyGrp");
		tWeaponBuyGrp.gameObject.SetActive(false);

		tEnchantGrp.gameObject.SetActive(false);
		tLackGrp.gameObject.SetActive(false);

		//조각석 강화 버튼 on
		tStonLackGrp.gameObject.SetActive(true);

		if (isCraftWeapon)
		{
			tStonLackGrp.gameObject.SetActive(false);
			return;
		}

		Transform tProcessGrp = tStonLackGrp.Find("ProcessGrp");
		Transform tEnchantBtnGrp = tStonLackGrp.Find("EnchantBtnGrp");

		UILabel lbProcessLabel = tProcessGrp.Find("Label").GetComponent<UILabel>();
		Transform tFront = tProcessGrp.Find("BgGrp").Find("Front");
		GameObject goUpIcon = tProcessGrp.Find("UpIcon").gameObject;

		UILabel lbNeedUpStone = tEnchantBtnGrp.Find("LabelGrp").Find("Label").GetComponent<UILabel>();

		int needStone = Manager.UI.Data.Weapon.items[weaponIdx].GetLevelUpCost();

		lbProcessLabel.text = string.Format("{0}/{1}", count, needCnt);
		tFront.localScale = new Vector3(1f, 1f, 0f);

		goUpIcon.SetActive(true);
		lbNeedUpStone.text = needStone.ToString();

		// Assigning onClick replaces any earlier delegate, unlike EventDelegate.Add.
		UIEventListener.Get(tEnchantBtnGrp.gameObject).onClick = WeaponEnchant;

		// 별 초기화 버튼
		SetButtonChangeReforgeState(tStonLackGrp, isReforged);
	}

	//강화 가능
	private void SetEnchartBtn(int weaponIdx, int count, int needCnt, bool isReforged = false)
	{
		//제작무기
		bool isCraftWeapon = WeaponUtil.IsCraftWeapon(weaponIdx);

		// Same layout as the stone lack group, but on EnchantGrp. Craft weapons end with every
		// group hidden.
		Transform tWeaponEnchantGrp = parent.transform.Find("WeaponEnchantGrp");
		Transform tEnchantGrp = tWeaponEnchantGrp.Find("EnchantGrp");
		Transform tStonLackGrp = tWeaponEnchantGrp.Find("StonLackGrp");
		Transform tLackGrp = tWeaponEnchantGrp.Find("LackGrp");
		Transform tProcessGrp = tEnchantGrp.Find("ProcessGrp");
		Transform tEnchantBtnGrp = tEnchantGrp.Find("EnchantBtnGrp");

		Transform tWeaponBuyGrp = parent.transform.Find("BuyGrp");
		tWeaponBuyGrp.gameObject.SetActive(false);

		//강화 버튼 on
		tEnchantGrp.gameObject.SetActive(true);
		//부족 버튼 off
		tLackGrp.gameObject.SetActive(false);
		tStonLackGrp.gameObject.SetActive(false);

		if (isCraftWeapon)
		{
			tEnchantGrp.gameObject.SetActive(false);
			return;
		}

		//효과
		int needStone = Manager.UI.Data.Weapon.items[weaponIdx].GetLevelUpCost();

		UILabel lbProcessLabel = tProcessGrp.Find("Label").GetComponent<UILabel>();
		Transform tFront = tProcessGrp.Find("BgGrp").Find("Front");

		GameObject goUpIcon = tProcessGrp.Find("UpIcon").gameObject;

		UILabel lbNeedStone = tEnchantBtnGrp.Find("LabelGrp").Find("Label").GetComponent<UILabel>();

		lbProcessLabel.text = string.Format("{0}/{1}", count, needCnt);
		tFront.localScale = new Vector3(1f, 1f, 0f);

		goUpIcon.SetActive(true);
		lbNeedStone.text = needStone.ToString();

		UIEventListener.Get(tEnchantBtnGrp.gameObject).onClick = WeaponEnchant;

		// 별 초기화 버튼
		SetButtonChangeReforgeState(tEnchantGrp, isReforged);
	}

	private void SetButtonReforgeState(Transform p, bool isEnabled)
	{
		// The star-reforge button shows only when the caller enables it, ReforgeCount is below
		// WeaponUtil's enabled maximum, and the weapon is not a craft weapon.
		WeaponItem wp = Manager.UI.Data.Weapon.items[curWeaponIdx];
		int maxReforgeCount = WeaponUtil.GetEnabledMaxReforgeCount(curWeaponIdx);
		if (wp.Base.ReforgeCount >= maxReforgeCount)
		{
			// 최대 강화치에 도달함, 강화 버튼 끔
			isEnabled = false;
		}

		if (WeaponUtil.IsCraftWeapon(curWeaponIdx))
		{
			isEnabled = false;
		}

		// 별 강화 버튼
		GameObject goReforgeBtn = p.Find("StarReworkBtnGrp").gameObject;
		goReforgeBtn.SetActive(isEnabled);
		if (goReforgeBtn.activeSelf)
		{
			UIButton btn = goReforgeBtn.GetComponent<UIButton>();
			btn.onClick.Clear();
			EventDelegate.Add(btn.onClick, OnClickButtonOpenReforge);
		}
	}

	private void SetButtonChangeReforgeState(Transform p, bool isEnabled)
	{
		// The star-reset button shows only when the caller enables it, ReforgeCount is above 0,
		// and the weapon is not a craft weapon.
		WeaponItem wp = Manager.UI.Data.Weapon.items[curWeaponIdx];

		if (wp.Base.ReforgeCount <= 0)
		{
			// 강화치가 없음, 초기화 버튼 숨김
			isEnabled = false;
		}

		if (WeaponUtil.IsCraftWeapon(curWeaponIdx))
		{
			isEnabled = false;
		}

		// 별 초기화 버튼
		GameObject goChangeReforgeBtn = p.Find("StarResetBtnGrp").gameObject;
		goChangeReforgeBtn.SetActive(isEnabled);
		if (goChangeReforgeBtn.activeSelf)
		{
			UIButton btn = goChangeReforgeBtn.GetComponent<UIButton>();
			btn.onClick.Clear();
			EventDelegate.Add(btn.onClick, OnClickButtonOpenChangeStatOption);
		}
	}


	private void SetCategoryTitle(string s)
	{
		// Title rows go into weaponStatsListItems like stat rows, so they are despawned with them.
		WeaponStatsListItem statsItem = CreateWeaponStatsListItem();
		statsItem.SetTitle(s);

		weaponStatsListItems.Add(statsItem);
	}

	private void SetStatList(StatsList statsList, int level, int grade, int reforgeCount = 0, bool isLevelFx = false)
	{
		// Always draws at least REFORGE_SLOT_COUNT rows and pads with empty rows. If that constant
		// were 4, two stats would give two filled rows and two empty ones, while six stats would
		// give six rows.
		int maxSlotCount = Mathf.Max((int)Const.WEAPON.REFORGE_SLOT_COUNT, statsList.Count);

		for (int i = 0; i < maxSlotCount; i++)
		{
			WeaponStatsListItem statsItem = CreateWeaponStatsListItem();

			if (i < statsList.Count)
			{
				var stat = statsList[i];

				string statsName = Manager.UI.Data.StatsName[stat.Target][stat.Type];

				float statsValue = stat.GetValue(curWeaponIdx, level, grade, reforgeCount);

				string statsStr = "-";

				// BUSTER_SEC keeps its fractional value. Every other stat is truncated through the
				// BigInteger cast before formatting.
				if (stat.Type == STATS.BUSTER_SEC)
				{
					statsStr = Manager.UI.Data.GetStatsStringFloat(stat.Target, stat.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, statsValue);
				}
				else
				{
					statsStr = Manager.UI.Data.GetStatsString(stat.Target, stat.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, (BigInteger)statsValue);
				}

				if (isLevelFx)
				{
					// In level-marking mode, a stat whose OpenLevel exceeds the weapon level is
					// flagged, and its caption is UI_ETC_231 formatted with that OpenLevel.
					statsItem.SetStats(statsName, statsStr, stat.ReforgeSlotCount, (stat.OpenLevel > level), System.String.Format(Manager.UI.Util.UIText("UI_ETC_231"), stat.OpenLevel));
				}
				else
				{
					statsItem.SetStats(statsName, statsStr, stat.ReforgeSlotCount, false, string.Empty);
				}
			}
			else
			{
				statsItem.SetEmptyStats();
			}

			weaponStatsListItems.Add(statsItem);
		}
	}

	private void SetCraftStatList(int weaponIdx)
	{
		// One filled row shows "+" followed by the material exp amount. The remaining slots up to
		// REFORGE_SLOT_COUNT are empty rows.
		int maxSlotCount = (int)Const.WEAPON.REFORGE_SLOT_COUNT;
		int activeSlotCount = 1;

		for (int i = 0; i < maxSlotCount; i++)
		{
			WeaponStatsListItem statsItem = CreateWeaponStatsListItem();

			if (i < activeSlotCount)
			{
				string statsName = Manager.UI.Util.UIText("UI_StatName_063");//획득량
				string statsValue = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str("+"), WeaponUtil.GetMaterialExp(weaponIdx).ToString()));

				statsItem.SetCraftStat(statsName, statsValue);
			}
			else
			{
				statsItem.SetEmptyStats();
			}

			weaponStatsListItems.Add(statsItem);
		}
	}

	private WeaponStatsListItem CreateWeaponStatsListItem()
	{
		// Loads the prefab by Resources path on each call and spawns it through SimplePool. It is
		// parented to the grid without keeping world position and moved to last sibling, so call
		// order is display order.
		GameObject asset = (GameObject)UnityEngine.Resources.Load("UI/Weapon/WeaponStatsListItem");
		WeaponStatsListItem weaponStatsListItem = SimplePool.Spawn(asset, Vector3.zero, Quaternion.identity).GetComponent<WeaponStatsListItem>();
		weaponStatsListItem.transform.SetParent(statsListGrid.transform, false);
		weaponStatsListItem.transform.SetAsLastSibling();

		weaponStatsListItem.gameObject.SetActive(true);

		return weaponStatsListItem;
	}

	private UILabel GetStatsLabel(Transform go, string tag, string text)
	{
		// Sets the Title label from the UIText key when the table has it and leaves it empty
		// otherwise. It then shows Info and returns its label preset to "-" for the caller to
		// fill.
		go.Find(tag).Find("Title").gameObject.SetActive(true);
		Transform tTitle = go.Find(tag).Find("Title").Find("Label");
		if (Singleton<Table.Manager>.Inst.Reader.UIText.ContainsKey(text))
		{
			tTitle.GetComponent<UILabel>().text = Manager.UI.Util.UIText(text);
		}
		else
		{
			tTitle.GetComponent<UILabel>().text = String.Empty;
		}

		go.Find(tag).Find("Info").gameObject.SetActive(true);
		UILabel lbStats = go.Find(tag).Find("Info").Find("Label").GetComponent<UILabel>();

		lbStats.text = "-";

		return lbStats;
	}

	// 무기 강화 UI 출력
	private void WeaponEnchant(GameObject go)
	{
		// The upgrade panel receives one argument, a list holding the character index and then the
		// weapon index.
		List<int> panelArgs = new List<int>()
		{
			charIdx, curWeaponIdx
		};

		Manager.UI.Panel.ShowPanel(UI_PANEL.WEAPON_UPGRADE_PANEL, new object[] { panelArgs });
	}

	// 전승횟수
	private void SetWeaponTransInfo(Transform go, int weaponIdx)
	{
		// Base.Grade counts transmissions. At 0 the group is hidden. Otherwise the first grade
		// icons of three are shown, so grade 2 lights icons 1 and 2, and any grade of 3 or more
		// lights all three.
		Transform tWeaponTransGrp = go.Find("WeaponTransGrp");

		WeaponItem wp = Manager.UI.Data.Weapon.items[weaponIdx];
		int grade = wp.Base.Grade;
		
		if (grade <= 0)
		{ // 무기가 전승한 적이 없으면 끔
			tWeaponTransGrp.gameObject.SetActive(false);
			return;
		}

		tWeaponTransGrp.gameObject.SetActive(true);
		List<GameObject> lGo = new List<GameObject>();
		lGo.Add(tWeaponTransGrp.Find("TransIcon1").gameObject);
		lGo.Add(tWeaponTransGrp.Find("TransIcon2").gameObject);
		lGo.Add(tWeaponTransGrp.Find("TransIcon3").gameObject);

		for (int i = 0; i < lGo.Count; i++)
		{
			if (i < grade)
			{
				lGo[i].SetActive(true);
			}
			else
			{ 
				lGo[i].SetActive(false);
			}
		}

		// 전승전직 라벨
		GameObject uiTransLabel = tWeaponTransGrp.Find("TransLabel").GetComponent<UILabel>().gameObject;
		UILabel uiTransLabelLabel = uiTransLabel.GetComponent<UILabel>();

		// The label text is shown while grade is at most TRANS_GRADE.TRANS.
		if (grade > (int)TRANS_GRADE.TRANS) 
		{ // 전직 후부터 전직라벨 숨김
			uiTransLabel.SetActive(false);
		}
		else
		{
			uiTransLabel.SetActive(true);
			uiTransLabelLabel.text = Manager.UI.Util.UIText("UI_TRANS_16");
		}
	}

	// 강화횟수
	private void SetWeaponReforgeInfo(Transform go, int weaponIdx)
	{
		Transform tReforgeCountGrp = go.Find("WeaponStarGrp");

		WeaponItem wp = Manager.UI.Data.Weapon.items[weaponIdx];
		int reforgeCount = wp.Base.ReforgeCount;

		UISprite uiReforgeIcon = tReforgeCountGrp.Find("StarIcon").GetComponent<UISprite>();
		UILabel lbReforgeCount = tReforgeCountGrp.Find("StarCount").GetComponent<UILabel>();

		// Icon and count are shown only from ReforgeCount 1 up. A count of 3 gives sprite
		// "icon_star_state_03" and the UI_REFORGE_003 text formatted with 3.
		uiReforgeIcon.gameObject.SetActive(reforgeCount >= 1);
		lbReforgeCount.gameObject.SetActive(reforgeCount >= 1);

		if (uiReforgeIcon.gameObject.activeSelf)
		{// 강화 1보다 크면 표시, 아니면 숨김
			uiReforgeIcon.spriteName = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str("icon_star_state_"), reforgeCount.ToString("00")));
			lbReforgeCount.text = string.Format(Manager.UI.Util.UIText("UI_REFORGE_003"), reforgeCount);
		}


		// 홀리무기일때, 위치 교정한다.
		var weaponInfo = Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];
		// The star group sits at a different local position for HOLY-grade weapons.
		if (weaponInfo.Grade == (int)LEGENDARY_WEAPON.HOLY) // 홀리
		{
			tReforgeCountGrp.localPosition = new Vector3(138f, 10f, 0f);
		}
		else
		{
			tReforgeCountGrp.localPosition = new Vector3(138f, 70f, 0f);
		}

		// 파티클
		var fxGroup = uiReforgeIcon.transform.Find("FxGroup/FxList");
		// Particles are collected once. All of them are stopped on every call and restarted only
		// at ReforgeCount 3 or more.
		if(starFxList.Count <= 0)
		{
			var childCount = fxGroup.childCount;
			for (int i = 0; i < childCount; i++)
			{
				starFxList.Add(fxGroup.GetChild(i).GetComponent<ParticleSystem>());
			}
		}
		starFxList.ForEach(i => i.Stop());
		if(reforgeCount >= 3)
		{
			starFxList.ForEach(i => i.Play());
		}
	}

	private void SetReforgeCircleFx(Transform go, int weaponIdx)
	{
		Transform tReforgeCountGrp = go.Find("EffectGrp/FxGroup/FxList");

		WeaponItem wp = Manager.UI.Data.Weapon.items[weaponIdx];
		int reforgeCount = wp.Base.ReforgeCount;

		// 파티클
		var fxGroup = tReforgeCountGrp;
		// Collected once, like the star particles. The circle effects are switched on and played
		// from ReforgeCount 1 and hidden and stopped at 0.
		if (starCircleFxList.Count <= 0)
		{
			var childCount = fxGroup.childCount;
			for (int i = 0; i < childCount; i++)
			{
				starCircleFxList.Add(fxGroup.GetChild(i).GetComponent<ParticleSystem>());
			}
		}

		if (reforgeCount >= 1)
		{
			starCircleFxList.ForEach(i =>
			{
				i.gameObject.SetActive(true);
				i.Play();
			});
		}
		else
		{
			starCircleFxList.ForEach(i =>
			{
				i.gameObject.SetActive(false);
				i.Stop();
			});
		}
	}

	// 비슷비슷한 UI에 가장 마지막에 띄우면 응? 할 수 있으니 웬만하면 꺼주자
	private void SetEmptyInfo(bool isEmpty)
	{
		// Emptying also returns the stat rows to the pool. Then HolyEmptyGrp takes the flag and
		// the Info, WeaponInfo and WeaponEnchantGrp groups take its opposite. Each group is
		// touched only if Find returns it.
		if (isEmpty)
		{
			weaponStatsListItems.ForEach(statsItem =>
			{
				SimplePool.Despawn(statsItem.gameObject);
			});
			weaponStatsListItems.Clear();	
		}

		Transform holyCaptionGrpTrf = parent.transform.Find("HolyEmptyGrp");
		if (holyCaptionGrpTrf) 
		{
			holyCaptionGrpTrf.gameObject.SetActive(isEmpty);	
		}

		bool isNotEmpty = !isEmpty;

		Transform infoGrpTrf = parent.transform.Find("Info");
		if (infoGrpTrf)
		{
			infoGrpTrf.gameObject.SetActive(isNotEmpty);	
		}
		
		Transform weaponInfo = parent.transform.Find("WeaponInfo");
		if (weaponInfo)
		{
			weaponInfo.gameObject.SetActive(isNotEmpty);	
		}
		
		Transform weaponEnchantGrpTrf = parent.transform.Find("WeaponEnchantGrp");
		if (weaponEnchantGrpTrf)
		{
			weaponEnchantGrpTrf.gameObject.SetActive(isNotEmpty);	
		}
	}

	// 무기 구입
	private void OnClickWeaponBuyBtn()
	{
		// Index 0 is treated as no shop row, so nothing opens.
		var itemData = GetWeaponBuyInfo();
		if (itemData.Index == 0) {
			return;
		}

		Manager.UI.Panel.ShowPanel(UI_PANEL.SINGLE_WEAPON_BUY_PANEL, new object[] { itemData });
	}

	// 무기 구입 데이터 조회
	private CArmsShop GetWeaponBuyInfo()
	{
		// Returns the first SMITH row, in dictionary enumeration order, whose BoxID equals
		// curWeaponIdx, or the type's default when none matches.
		foreach (var item in Singleton<Table.Manager>.Inst.Reader.ArmsShop)
		{
			CArmsShop rowData = item.Value;

			if (rowData.ShopType == (int)ARMS_SHOP_TYPE.SMITH && rowData.BoxID == curWeaponIdx)
			{
				return rowData;
			}
		}

		return default(CArmsShop);
	}

	// 열망무기 재료 획득
	private void SetLackMythWeaponBtn(int weaponIdx, int count, int needCnt, bool isMaxLv = false, bool isReforged = false)
	{
		//제작무기
		bool isCraftWeapon = WeaponUtil.IsCraftWeapon(weaponIdx);

		// Hides the standard enchant and buy groups and shows MythWeaponGainGrp. For craft weapons
		// all of these end hidden.
		parent.transform.Find("WeaponEnchantGrp").gameObject.SetActive(false);
		parent.transform.Find("BuyGrp").gameObject.SetActive(false);

		Transform tMythWeaponGainGrp = parent.transform.Find("MythWeaponGainGrp");
		tMythWeaponGainGrp.gameObject.SetActive(true);

		if (isCraftWeapon)
		{
			tMythWeaponGainGrp.gameObject.SetActive(false);
			return;
		}

		Transform tProcessGrp = tMythWeaponGainGrp.Find("ProcessGrp");
		Transform tGainBtnGrp = tMythWeaponGainGrp.Find("GainBtnGrp");

		UILabel lbProcessLabel = tProcessGrp.Find("Label").GetComponent<UILabel>();
		Transform tFront = tProcessGrp.Find("BgGrp/Front");

		string needCntStr = needCnt == 0 ? "-" : needCnt.ToString();
		lbProcessLabel.text = string.Format("{0}/{1}", count, needCntStr);

		// front 사이즈
		float width = (float)count / (float)needCnt;
		width = width > 1f ? 1f : width;
		if (Single.IsNaN(width)) width = 1f; // 0으로 나누면 NaN
		tFront.localScale = new Vector3(width, 1f, 0f);

		// 획득버튼
		tGainBtnGrp.gameObject.GetComponent<UIButton>().onClick.Clear();
		// Cleared first so repeated refreshes keep a single gain handler.
		EventDelegate.Add(tGainBtnGrp.gameObject.GetComponent<UIButton>().onClick, OnClickMythWeaponGain);

		// 별 강화 버튼
		SetButtonReforgeState(tMythWeaponGainGrp, isMaxLv);
		SetButtonChangeReforgeState(tMythWeaponGainGrp, isReforged);
	}

	private void OnClickMythWeaponGain()
	{
		// The materials panel gets the helper flag, the character index and the weapon index, in
		// that order.
		Manager.UI.Panel.ShowPanel(UI_PANEL.MYTHWEAPON_MATERIALS_PANEL, new object[] { isHelper, charIdx, curWeaponIdx });
	}

	private void OnClickButtonOpenReforge()
	{
		// Opens the reforge panel with the character and the weapon.
		Manager.UI.Panel.ShowPanel(UI_PANEL.WEAPON_REFORGE_PANEL, new object[] { charIdx, curWeaponIdx });
	}

	// 스텟 옵션개방 UI 
	private void OnClickButtonOpenChangeStatOption()
	{
		// The stat change panel receives only the weapon index.
		Manager.UI.Panel.ShowPanel(UI_PANEL.WEAPON_REFORGE_CHANGE_STAT_PANEL, new object[] { curWeaponIdx });
	}
}
