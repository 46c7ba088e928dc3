/*
 * Builds and refreshes the upgrade screen for one owned weapon. It shows the title, icon, stat
 * rows, stone balance, material progress bar, transcendence icons and the action buttons. SetInfo
 * redraws everything from weaponIdx, reading the Arms table for static data and
 * Manager.UI.Data.Weapon.items for the owned copy. Init calls SetInfo(true), which leaves out the
 * stat list; OpenAniEndEvent fills it after the opening animation. Enchanting, equipping and
 * prev/next navigation change the weapon data or weaponIdx and then call SetInfo(false). Stat rows
 * are pooled WeaponUpgradeStatsListItem objects parented under itemGrid, and every redraw despawns
 * them and spawns them again.
 */
using App;
using App.Enum;
using App.UI;
using Core.BigInt;
using static Global;
using System;
using System.Collections.Generic;
using TBL.Data;
using UnityEngine;

public class WeaponUpPanel : TSBasePanel
{
	[SerializeField]
	private UIGrid itemGrid;

	[SerializeField]
	private UISprite iconStar;

	[SerializeField]
	private UILabel labelStar;

	/// <summary>
	/// Key into both the Arms table and Weapon.items, read by every Set* method; navigation
	/// replaces it before a redraw.
	/// </summary>
	private int weaponIdx;

	/// <summary>
	/// Character whose Base.SetWeapon receives weaponIdx in EquipWeapon.
	/// </summary>
	private int charIdx;

	/// <summary>
	/// Stays null until the first SetParticle call, and SetParticle uses that null to spawn the
	/// effect prefab only once.
	/// </summary>
	private List<ParticleSystem> effects;

	private TweenScale twLevel;

	private GameObject upIcon;

	private bool isLevelUp;

	/// <summary>
	/// Rows currently spawned in itemGrid, kept so SetInfo can return each one to the pool.
	/// </summary>
	private List<WeaponUpgradeStatsListItem> weaponStatsListItems = new List<WeaponUpgradeStatsListItem>();

	/// <summary>
	/// True until SetPreNextBtn first binds the prev/next handlers, so later redraws do not bind
	/// them again.
	/// </summary>
	private bool isFirst;

	/// <summary>
	/// Neighbour indices from GameInfoPanel, refreshed on each SetPreNextBtn; a negative value
	/// hides that button.
	/// </summary>
	private int prevIdx;

	private int nextIdx;

	/// <summary>
	/// Drag target chosen in OnDragPrevBtn/OnDragNextBtn; 0 means no pending target.
	/// </summary>
	private int tempWeaponIdx;

	/// <summary>
	/// data[0] must be a List&lt;int&gt; holding the character index at [0] and the weapon index at
	/// [1]. isFirst is set before SetInfo so SetPreNextBtn binds its handlers on this first draw.
	/// </summary>
	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		List<int> indexes = (List<int>)data[0];
		this.charIdx = indexes[0];
		this.weaponIdx = indexes[1];
		this.isFirst = true;
		this.SetInfo(true);
		base.transform.gameObject.SetActive(true);
	}

	/// <summary>
	/// Despawns the previous rows first, otherwise each redraw would append another full set to
	/// itemGrid. With isOpen true the stat list stays empty until OpenAniEndEvent calls
	/// SetDetailInfo.
	/// </summary>
	private void SetInfo(bool isOpen = false)
	{
		this.weaponStatsListItems.ForEach(delegate(WeaponUpgradeStatsListItem statsItem)
		{
			Core.Utils.SimplePool.Despawn(statsItem.gameObject);
		});
		this.weaponStatsListItems.Clear();
		this.SetTitle(this.weaponIdx);
		if (!isOpen)
		{
			this.SetDetailInfo(this.weaponIdx);
		}
		this.SetIcon(this.weaponIdx);
		this.SetParticle();
		this.SetAsset();
		this.SetProcess();
		this.SetBtn();
		this.SetWeaponTrans();
		this.SetPreNextBtn();
	}

	public override void OpenAniEndEvent()
	{
		base.OpenAniEndEvent();
		this.SetDetailInfo(this.weaponIdx);
	}

	/// <summary>
	/// Grade comes from the static Arms entry and indexes GradeInfo for the grade text.
	/// </summary>
	private void SetTitle(int weaponIdx)
	{
		int grade = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].Grade;
		Transform titleGrp = this.mainPanel.transform.Find("Title");
		UISprite gradeIcon = titleGrp.Find("Icon").GetComponent<UISprite>();
		UISprite gradeBg = titleGrp.Find("Bg").GetComponent<UISprite>();
		UILabel nameLabel = titleGrp.Find("NameLabelGrp").Find("Label").GetComponent<UILabel>();
		UILabel gradeLabel = titleGrp.Find("GradeLabelGrp").Find("Label").GetComponent<UILabel>();
		gradeIcon.spriteName = WeaponUtil.GetGradeIconName(grade);
		gradeBg.spriteName = WeaponUtil.GetGradeBackground(grade);
		nameLabel.text = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx].Name;
		gradeLabel.text = Manager.UI.Util.UIText(Manager.UI.Data.GradeInfo[grade].text);
		this.SetHolySeasonMark();
	}

	/// <summary>
	/// The mark is shown only for grade 6. Its sprite name is built by concatenation, so HolySeason
	/// 3 gives "Icon_HolyS03".
	/// </summary>
	private void SetHolySeasonMark()
	{
		Transform holySeasonGrp = this.mainPanel.transform.Find("GOHolySeasonGrp");
		CArms cArms = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[this.weaponIdx];
		if (cArms.Grade != 6)
		{
			holySeasonGrp.gameObject.SetActive(false);
			return;
		}
		holySeasonGrp.gameObject.SetActive(true);
		Transform seasonMark = holySeasonGrp.Find("SPHolySeason");
		UISprite seasonSprite = seasonMark.gameObject.GetComponent<UISprite>();
		seasonSprite.spriteName = "Icon_HolyS0" + cArms.HolySeason;
	}

	/// <summary>
	/// Level, grade and reforge count come from the owned item, not the table, so the rows show the
	/// player's values. Each category title must be added right before its rows, because rows are
	/// appended as last siblings and the grid lays them out in creation order.
	/// </summary>
	private void SetDetailInfo(int weaponIdx)
	{
		int level = Manager.UI.Data.Weapon.items[weaponIdx].Base.Level;
		int grade = Manager.UI.Data.Weapon.items[weaponIdx].Base.Grade;
		int reforgeCount = Manager.UI.Data.Weapon.items[weaponIdx].Base.ReforgeCount;
		// Grade 6 splits the stats with SeparateHolyStat, and the holy list is drawn with
		// isLevelFx so rows above the current level show as locked.
		if (Manager.UI.Data.Weapon.items[weaponIdx].GetGrade() == 6)
		{
			this.SetCategoryTitle("UI_Arm_04");
			StatsList statsList = new StatsList();
			StatsList holyStatsList = new StatsList();
			Manager.UI.Util.SeparateHolyStat(weaponIdx, ref statsList, ref holyStatsList);
			this.SetStatList(statsList, level, grade, reforgeCount, false);
			this.SetCategoryTitle("UI_Arm_12");
			this.SetStatList(holyStatsList, level, grade, reforgeCount, true);
		}
		else
		{
			this.SetCategoryTitle("UI_Arm_03");
			StatsList equipStatList = Manager.UI.Data.Weapon.items[weaponIdx].Base.GetStatList(WEAPON_APPLY.EQUIP);
			this.SetStatList(equipStatList, level, grade, reforgeCount, false);
			this.SetCategoryTitle("UI_Arm_04");
			StatsList haveStatList = Manager.UI.Data.Weapon.items[weaponIdx].Base.GetStatList(WEAPON_APPLY.HAVE);
			this.SetStatList(haveStatList, level, grade, reforgeCount, false);
		}
		// Runs once after every row is added so the grid lays them all out together.
		this.itemGrid.Reposition();
	}

	/// <summary>
	/// The icon's atlas is replaced only when its name differs from the table's AtlasName, which
	/// avoids a pool lookup when it already matches.
	/// </summary>
	private void SetIcon(int weaponIdx)
	{
		Transform weaponInfo = this.mainPanel.transform.Find("InfoGrp").Find("WeaponInfo");
		UISprite weaponIcon = weaponInfo.Find("Icon").GetComponent<UISprite>();
		UISprite frontEffect = weaponInfo.Find("EffectGrp").Find("Front").GetComponent<UISprite>();
		UISprite backEffect = weaponInfo.Find("EffectGrp").Find("Back").GetComponent<UISprite>();
		UILabel levelLabel = weaponInfo.Find("LevelLabelGrp").Find("Label").GetComponent<UILabel>();
		GameObject maxLabel = weaponInfo.Find("LBMax").gameObject;
		CArms cArms = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];
		CArms iconArms = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[weaponIdx];
		weaponIcon.spriteName = iconArms.ArmIcon;
		if (weaponIcon.atlas.name != iconArms.AtlasName)
		{
			UIAtlas atlas = Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + iconArms.AtlasName);
			weaponIcon.atlas = atlas;
		}
		// Icon scale comes from UpgradeIconSize, with z set to 0.
		weaponIcon.transform.localScale = new Vector3(cArms.UpgradeIconSize, cArms.UpgradeIconSize, 0f);
		frontEffect.color = Manager.UI.Data.GradeInfo[iconArms.Grade].inCir;
		backEffect.color = Manager.UI.Data.GradeInfo[iconArms.Grade].outCir;
		// At max level the numeric level is hidden and the LBMax label is shown.
		if (Manager.UI.Data.Weapon.items[weaponIdx].IsMaxLv())
		{
			weaponInfo.Find("LevelLabelGrp").gameObject.SetActive(false);
			maxLabel.SetActive(true);
		}
		else
		{
			weaponInfo.Find("LevelLabelGrp").gameObject.SetActive(true);
			maxLabel.SetActive(false);
			levelLabel.text = Manager.UI.Data.Weapon.items[weaponIdx].Base.Level.ToString();
		}
		WeaponItem weaponItem = Manager.UI.Data.Weapon.items[weaponIdx];
		int reforgeCount = weaponItem.Base.ReforgeCount;
		this.iconStar.gameObject.SetActive(reforgeCount >= 1);
		this.labelStar.gameObject.SetActive(reforgeCount >= 1);
		// The reforge star appears only from one reforge up. The count is zero-padded, so 3 gives
		// "icon_star_state_03".
		if (reforgeCount >= 1)
		{
			this.iconStar.spriteName = "icon_star_state_" + reforgeCount.ToString("00");
			this.labelStar.text = string.Format(Manager.UI.Util.UIText("UI_REFORGE_003"), reforgeCount);
		}
	}

	/// <summary>
	/// Adds the weapon-up effect prefab under WeaponInfo and caches the ParticleSystem on each of
	/// its direct children for NextEchentWeapon.
	/// </summary>
	private void SetParticle()
	{
		if (this.effects != null)
		{
			return;
		}
		this.effects = new List<ParticleSystem>();
		GameObject weaponInfo = this.mainPanel.transform.Find("InfoGrp").Find("WeaponInfo").gameObject;
		Transform effectRoot = NGUITools.AddChild(weaponInfo, Manager.Resource.LoadUiResource("Effects/UI/eff_UI_weaponup", true)).transform;
		this.twLevel = weaponInfo.transform.Find("LevelLabelGrp").GetComponent<TweenScale>();
		this.upIcon = weaponInfo.transform.Find("LevelLabelGrp").Find("UpIcon").gameObject;
		effectRoot.name = "WeaponUpEffect";
		int i = 0;
		int childCount = effectRoot.childCount;
		while (i < childCount)
		{
			this.effects.Add(effectRoot.GetChild(i).GetComponent<ParticleSystem>());
			i++;
		}
		// When the level tween finishes, isLevelUp is cleared and the up arrow that
		// NextEchentWeapon showed is hidden again.
		this.twLevel.onFinished.Add(new EventDelegate(delegate
		{
			this.isLevelUp = false;
			this.upIcon.SetActive(false);
		}));
	}

	private void SetAsset()
	{
		Transform stoneLabelGrp = this.mainPanel.transform.Find("StoneGrp").Find("LabelGrp");
		UILabel stoneLabel = stoneLabelGrp.Find("Label").GetComponent<UILabel>();
		stoneLabel.text = Global.Data.User.Assets[ASSET.STONE].Value.ToDisplay(false);
	}

	/// <summary>
	/// Grade 6 weapons use the separate HolyBtnGrp layout. Other weapons hide it, hide all three
	/// enchant buttons, then show exactly one.
	/// </summary>
	private void SetBtn()
	{
		if (Manager.UI.Data.Weapon.items[this.weaponIdx].GetGrade() == 6)
		{
			this.SetHolyBtn();
			return;
		}
		Transform btnGrp = this.mainPanel.transform.Find("BtnGrp");
		Transform closeBtn = btnGrp.Find("CloseBtn");
		Transform disableEnchantBtn = btnGrp.Find("DisableEnchantBtn");
		Transform enchantBtn = btnGrp.Find("EnchantBtn");
		Transform maxEnchantBtn = btnGrp.Find("MaxEnchantBtn");
		Transform holyBtnGrp = this.mainPanel.transform.Find("HolyBtnGrp");
		holyBtnGrp.gameObject.SetActive(false);
		btnGrp.gameObject.SetActive(true);
		int count = Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Count;
		BigInteger stoneAmount = Global.Data.User.Assets[ASSET.STONE].Value;
		UILabel disableTitle = disableEnchantBtn.Find("Title").GetComponent<UILabel>();
		UILabel enchantCostLabel = enchantBtn.Find("BtnGrp").Find("LabelGrp").Find("Label").GetComponent<UILabel>();
		UILabel disableCostLabel = disableEnchantBtn.Find("BtnGrp").Find("LabelGrp").Find("Label").GetComponent<UILabel>();
		disableEnchantBtn.gameObject.SetActive(false);
		enchantBtn.gameObject.SetActive(false);
		maxEnchantBtn.gameObject.SetActive(false);
		UIEventListener.Get(closeBtn.gameObject).onClick = new UIEventListener.VoidDelegate(this.ClosePanel);
		if (Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Equipped)
		{
			this.SetEquipBtn(true);
		}
		else
		{
			this.SetEquipBtn(false);
		}
		// At max level only MaxEnchantBtn is shown, and the method returns before the enchant
		// click handler is bound.
		if (Manager.UI.Data.Weapon.items[this.weaponIdx].IsMaxLv())
		{
			maxEnchantBtn.gameObject.SetActive(true);
			return;
		}
		int levelUpItemCount = Manager.UI.Data.Weapon.items[this.weaponIdx].GetLevelUpItemCount();
		int levelUpCost = Manager.UI.Data.Weapon.items[this.weaponIdx].GetLevelUpCost();
		enchantCostLabel.text = levelUpCost.ToString();
		disableCostLabel.text = levelUpCost.ToString();
		// The cost is compared as a BigInteger against the stone balance.
		bool hasEnoughStone = stoneAmount >= (BigInteger)levelUpCost;
		bool hasEnoughItems = count >= levelUpItemCount;
		if (hasEnoughStone && hasEnoughItems)
		{
			enchantBtn.gameObject.SetActive(true);
		}
		else
		{
			if (!hasEnoughItems)
			{
				disableTitle.text = Manager.UI.Util.UIText("UI_ETC_054");
			}
			// When both checks fail, the stone message wins because it is written last. For
			// example, with cost 500, 300 stones, and 2 of 3 items, the title reads UI_Arm_10.
			if (!hasEnoughStone)
			{
				disableTitle.text = Manager.UI.Util.UIText("UI_Arm_10");
			}
			disableEnchantBtn.gameObject.SetActive(true);
		}
		UIEventListener.Get(enchantBtn.gameObject).onClick = new UIEventListener.VoidDelegate(this.EchentWeapon);
	}

	/// <summary>
	/// Same flow as SetBtn on the holy button group, but without equip or unequip buttons.
	/// </summary>
	private void SetHolyBtn()
	{
		Transform btnGrp = this.mainPanel.transform.Find("BtnGrp");
		btnGrp.gameObject.SetActive(false);
		Transform holyBtnGrp = this.mainPanel.transform.Find("HolyBtnGrp");
		holyBtnGrp.gameObject.SetActive(true);
		Transform disableEnchantBtn = holyBtnGrp.Find("DisableEnchantBtn");
		Transform enchantBtn = holyBtnGrp.Find("EnchantBtn");
		Transform maxEnchantBtn = holyBtnGrp.Find("MaxEnchantBtn");
		Transform closeBtn = holyBtnGrp.Find("CloseBtn");
		UIEventListener.Get(closeBtn.gameObject).onClick = new UIEventListener.VoidDelegate(this.ClosePanel);
		int count = Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Count;
		BigInteger stoneAmount = Global.Data.User.Assets[ASSET.STONE].Value;
		UILabel disableTitle = disableEnchantBtn.Find("Title").GetComponent<UILabel>();
		UILabel enchantCostLabel = enchantBtn.Find("BtnGrp").Find("LabelGrp").Find("Label").GetComponent<UILabel>();
		UILabel disableCostLabel = disableEnchantBtn.Find("BtnGrp").Find("LabelGrp").Find("Label").GetComponent<UILabel>();
		disableEnchantBtn.gameObject.SetActive(false);
		enchantBtn.gameObject.SetActive(false);
		maxEnchantBtn.gameObject.SetActive(false);
		if (Manager.UI.Data.Weapon.items[this.weaponIdx].IsMaxLv())
		{
			maxEnchantBtn.gameObject.SetActive(true);
			return;
		}
		int levelUpItemCount = Manager.UI.Data.Weapon.items[this.weaponIdx].GetLevelUpItemCount();
		int levelUpCost = Manager.UI.Data.Weapon.items[this.weaponIdx].GetLevelUpCost();
		enchantCostLabel.text = levelUpCost.ToString();
		disableCostLabel.text = levelUpCost.ToString();
		bool hasEnoughStone = stoneAmount >= (BigInteger)levelUpCost;
		bool hasEnoughItems = count >= levelUpItemCount;
		if (hasEnoughStone && hasEnoughItems)
		{
			enchantBtn.gameObject.SetActive(true);
		}
		else
		{
			if (!hasEnoughItems)
			{
				disableTitle.text = Manager.UI.Util.UIText("UI_ETC_054");
			}
			if (!hasEnoughStone)
			{
				disableTitle.text = Manager.UI.Util.UIText("UI_Arm_10");
			}
			disableEnchantBtn.gameObject.SetActive(true);
		}
		UIEventListener.Get(enchantBtn.gameObject).onClick = new UIEventListener.VoidDelegate(this.EchentWeapon);
	}

	/// <summary>
	/// Toggles which of the two buttons is visible; only EquipBtn gets a click handler here.
	/// </summary>
	private void SetEquipBtn(bool isSet)
	{
		Transform btnGrp = this.mainPanel.transform.Find("BtnGrp");
		Transform unequipBtn = btnGrp.Find("UnequipBtn");
		Transform equipBtn = btnGrp.Find("EquipBtn");
		if (isSet)
		{
			equipBtn.gameObject.SetActive(false);
			unequipBtn.gameObject.SetActive(true);
		}
		else
		{
			equipBtn.gameObject.SetActive(true);
			unequipBtn.gameObject.SetActive(false);
		}
		UIEventListener.Get(equipBtn.gameObject).onClick = new UIEventListener.VoidDelegate(this.EquipWeapon);
	}

	/// <summary>
	/// Asks the loaded GameInfoPanel for the neighbouring weapon in each direction. Any exception,
	/// such as that panel being absent, hides both buttons.
	/// </summary>
	private void SetPreNextBtn()
	{
		Transform nextBtnGrp = this.mainPanel.transform.Find("NextBtnGrp");
		Transform nextBtn = nextBtnGrp.Find("GONext");
		Transform prevBtn = nextBtnGrp.Find("GOPrev");
		try
		{
			this.prevIdx = Manager.UI.Panel.loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().GetPrevNextWeaponIdx(this.weaponIdx, true);
			this.nextIdx = Manager.UI.Panel.loadedPanel[UI_PANEL.GAME_INFO_PANEL].GetComponent<GameInfoPanel>().GetPrevNextWeaponIdx(this.weaponIdx, false);
			if (this.prevIdx < 0)
			{
				prevBtn.gameObject.SetActive(false);
			}
			else
			{
				prevBtn.gameObject.SetActive(true);
			}
			if (this.nextIdx < 0)
			{
				nextBtn.gameObject.SetActive(false);
			}
			else
			{
				nextBtn.gameObject.SetActive(true);
			}
			// The delegates read prevIdx and nextIdx when they fire, so binding them once is
			// enough even though the indices change on every redraw.
			if (this.isFirst)
			{
				prevBtn.gameObject.GetComponent<UIButton>().onClick.Clear();
				EventDelegate.Add(prevBtn.gameObject.GetComponent<UIButton>().onClick, delegate
				{
					this.OnClickPrevBtn();
				});
				prevBtn.GetComponent<UIEventListener>().onDrag = new UIEventListener.VectorDelegate(this.OnDragPrevBtn);
				prevBtn.GetComponent<UIEventListener>().onDragOver = new UIEventListener.VoidDelegate(this.OnDragEndBtns);
				nextBtn.gameObject.GetComponent<UIButton>().onClick.Clear();
				EventDelegate.Add(nextBtn.gameObject.GetComponent<UIButton>().onClick, delegate
				{
					this.OnClickNextBtn();
				});
				nextBtn.GetComponent<UIEventListener>().onDrag = new UIEventListener.VectorDelegate(this.OnDragNextBtn);
				nextBtn.GetComponent<UIEventListener>().onDragOver = new UIEventListener.VoidDelegate(this.OnDragEndBtns);
				this.isFirst = false;
			}
		}
		catch (Exception)
		{
			nextBtn.gameObject.SetActive(false);
			prevBtn.gameObject.SetActive(false);
		}
	}

	private void OnClickPrevBtn()
	{
		this.weaponIdx = this.prevIdx;
		this.SetInfo(false);
	}

	private void OnClickNextBtn()
	{
		this.weaponIdx = this.nextIdx;
		this.SetInfo(false);
	}

	/// <summary>
	/// A drag whose x delta is below 10 picks the previous weapon as the pending target, which
	/// OnDragEndBtns then applies.
	/// </summary>
	private void OnDragPrevBtn(GameObject go, Vector2 delta)
	{
		if (delta.x < 10f)
		{
			this.tempWeaponIdx = this.prevIdx;
		}
	}

	/// <summary>
	/// Mirrors OnDragPrevBtn: a drag whose x delta is above -10 picks the next weapon.
	/// </summary>
	private void OnDragNextBtn(GameObject go, Vector2 delta)
	{
		if (delta.x > -10f)
		{
			this.tempWeaponIdx = this.nextIdx;
		}
	}

	/// <summary>
	/// Applies the pending drag target and redraws, then resets it to 0 so a later drag-over
	/// without a drag does nothing.
	/// </summary>
	private void OnDragEndBtns(GameObject go)
	{
		if (this.tempWeaponIdx != 0)
		{
			this.weaponIdx = this.tempWeaponIdx;
			this.SetInfo(false);
		}
		this.tempWeaponIdx = 0;
	}

	private void SetCategoryTitle(string s)
	{
		WeaponUpgradeStatsListItem weaponUpgradeStatsListItem = this.CreateWeaponStatsListItem();
		weaponUpgradeStatsListItem.SetTitle(s);
		this.weaponStatsListItems.Add(weaponUpgradeStatsListItem);
	}

	/// <summary>
	/// Always produces at least four rows, padding with empty ones. A list of 2 stats gives 2
	/// filled rows and 2 blank rows. A list of 6 gives 6 rows.
	/// </summary>
	private void SetStatList(StatsList statsList, int level, int grade, int reforgeCount = 0, bool isLevelFx = false)
	{
		int rowCount = Mathf.Max(4, statsList.Count);
		for (int i = 0; i < rowCount; i++)
		{
			WeaponUpgradeStatsListItem weaponUpgradeStatsListItem = this.CreateWeaponStatsListItem();
			if (i < statsList.Count)
			{
				Stats stats = statsList[i];
				string statName = Manager.UI.Data.StatsName[stats.Target][stats.Type];
				string valStr = "-";
				float value = stats.GetValue(this.weaponIdx, level, grade, reforgeCount);
				// BUSTER_SEC is formatted as a float; every other stat is truncated to a
				// BigInteger before formatting.
				if (stats.Type == STATS.BUSTER_SEC)
				{
					valStr = Manager.UI.Data.GetStatsStringFloat(stats.Target, stats.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, value, false);
				}
				else
				{
					valStr = Manager.UI.Data.GetStatsString(stats.Target, stats.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, (BigInteger)value, false);
				}
				string valUpStr = "-";
				// The next-level value is computed only when `level` is below max, otherwise the
				// upgrade column shows "-".
				if (!Manager.UI.Data.Weapon.items[this.weaponIdx].IsMaxLv(level))
				{
					float nextValue = stats.GetValue(this.weaponIdx, level + 1, grade, reforgeCount);
					if (stats.Type == STATS.BUSTER_SEC)
					{
						valUpStr = Manager.UI.Data.GetStatsStringFloat(stats.Target, stats.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, nextValue, false);
					}
					else
					{
						valUpStr = Manager.UI.Data.GetStatsString(stats.Target, stats.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, (BigInteger)nextValue, false);
					}
				}
				// In holy mode a row is locked when its OpenLevel exceeds the current level, and
				// the lock text is formatted with that OpenLevel.
				if (isLevelFx)
				{
					weaponUpgradeStatsListItem.SetStats(statName, valStr, valUpStr, stats.ReforgeSlotCount, stats.OpenLevel > level, string.Format(Manager.UI.Util.UIText("UI_ETC_231"), stats.OpenLevel));
				}
				else
				{
					weaponUpgradeStatsListItem.SetStats(statName, valStr, valUpStr, stats.ReforgeSlotCount, false, string.Empty);
				}
			}
			else
			{
				weaponUpgradeStatsListItem.SetEmptyStats();
			}
			this.weaponStatsListItems.Add(weaponUpgradeStatsListItem);
		}
	}

	/// <summary>
	/// Loads the row prefab, takes an instance from SimplePool, and parents it under itemGrid in
	/// local space. It is made last sibling so creation order matches display order.
	/// </summary>
	private WeaponUpgradeStatsListItem CreateWeaponStatsListItem()
	{
		GameObject original = (GameObject)Resources.Load("UI/Weapon/WeaponUpgradeStatsListItem");
		WeaponUpgradeStatsListItem item = Core.Utils.SimplePool.Spawn(original, Vector3.zero, Quaternion.identity).GetComponent<WeaponUpgradeStatsListItem>();
		item.transform.SetParent(this.itemGrid.transform, false);
		item.transform.SetAsLastSibling();
		item.gameObject.SetActive(true);
		return item;
	}

	/// <summary>
	/// Activates the Title, Info and Upgrade children under `tag` and returns the Info and Upgrade
	/// labels in that order, both set to "-". The title text is filled only when `text` exists as a
	/// UIText key; otherwise it is empty.
	/// </summary>
	private List<UILabel> GetStatsLabel(Transform go, string tag, string text)
	{
		List<UILabel> labels = new List<UILabel>();
		go.Find(tag).Find("Title").gameObject.SetActive(true);
		Transform titleLabel = go.Find(tag).Find("Title").Find("Label");
		if (Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText.ContainsKey(text))
		{
			titleLabel.GetComponent<UILabel>().text = Manager.UI.Util.UIText(text);
		}
		else
		{
			titleLabel.GetComponent<UILabel>().text = string.Empty;
		}
		go.Find(tag).Find("Info").gameObject.SetActive(true);
		UILabel infoLabel = go.Find(tag).Find("Info").Find("Label").GetComponent<UILabel>();
		infoLabel.text = "-";
		labels.Add(infoLabel);
		go.Find(tag).Find("Upgrade").gameObject.SetActive(true);
		UILabel upgradeLabel = go.Find(tag).Find("Upgrade").Find("Label").GetComponent<UILabel>();
		upgradeLabel.text = "-";
		labels.Add(upgradeLabel);
		return labels;
	}

	/// <summary>
	/// Does nothing while isLevelUp is true. Otherwise it asks the weapon item to level up and
	/// passes NextEchentWeapon as the completion callback.
	/// </summary>
	private void EchentWeapon(GameObject go)
	{
		if (this.isLevelUp)
		{
			return;
		}
		Manager.UI.Data.Weapon.items[this.weaponIdx].levelUp(this.weaponIdx, new Action(this.NextEchentWeapon));
	}

	/// <summary>
	/// Runs after the level-up completes. It refreshes the weapon elsewhere through RefrashWeapon
	/// and redraws this panel.
	/// </summary>
	private void NextEchentWeapon()
	{
		Manager.UI.Panel.RefrashWeapon(this.weaponIdx);
		this.SetInfo(false);
		// Stops every particle system before playing them, so the burst restarts even if the last
		// one is still running.
		int i = 0;
		int stopCount = this.effects.Count;
		while (i < stopCount)
		{
			this.effects[i].Stop();
			i++;
		}
		int j = 0;
		int playCount = this.effects.Count;
		while (j < playCount)
		{
			this.effects[j].Play();
			j++;
		}
		// Shows the up arrow and replays the level tween from its start; the finish handler from
		// SetParticle hides the arrow again.
		this.upIcon.SetActive(true);
		this.twLevel.ResetToBeginning();
		this.twLevel.PlayForward();
	}

	/// <summary>
	/// Fills the material bar by scaling its x axis with owned/needed. For a weapon not yet owned
	/// it shows "0/1" on an empty bar, and at max level it shows the owned count over "-" on a full
	/// bar.
	/// </summary>
	private void SetProcess()
	{
		Transform processGrp = this.mainPanel.transform.Find("ProcessGrp");
		UILabel countLabel = processGrp.Find("Label").GetComponent<UILabel>();
		UISprite barFront = processGrp.Find("BgGrp").Find("Front").GetComponent<UISprite>();
		GameObject levelUpReadyIcon = processGrp.Find("UpIcon").gameObject;
		int needCount = 0;
		int ownedCount = 0;
		float fillRatio;
		if (!Manager.UI.Data.Weapon.ContainsKey(this.weaponIdx))
		{
			fillRatio = 0f;
			countLabel.text = 0 + "/" + 1;
			levelUpReadyIcon.SetActive(false);
		}
		else if (Manager.UI.Data.Weapon.items[this.weaponIdx].IsMaxLv())
		{
			ownedCount = Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Count;
			fillRatio = 1f;
			countLabel.text = ownedCount + "/ -";
			levelUpReadyIcon.SetActive(false);
		}
		else
		{
			ownedCount = Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Count;
			needCount = Manager.UI.Data.Weapon.items[this.weaponIdx].GetLevelUpItemCount();
			// For example, 7 owned of 10 needed gives 0.7 and "7/10" with the ready icon hidden.
			// 12 of 10 gives 1.2, which is clamped to 1 below, and the icon is shown.
			fillRatio = (float)ownedCount / (float)needCount;
			countLabel.text = ownedCount + "/" + needCount;
			if (ownedCount < needCount)
			{
				levelUpReadyIcon.SetActive(false);
			}
			else
			{
				levelUpReadyIcon.SetActive(true);
			}
		}
		fillRatio = ((fillRatio <= 1f) ? fillRatio : 1f);
		barFront.transform.localScale = new Vector3(fillRatio, 1f, 0f);
	}

	/// <summary>
	/// Uses the owned item's Grade as the transcendence count. Zero or less hides the group, and
	/// only a grade of exactly 1 shows the UI_TRANS_16 label.
	/// </summary>
	private void SetWeaponTrans()
	{
		Transform transGrp = this.mainPanel.transform.Find("TransGrp");
		int transGrade = Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Grade;
		if (transGrade <= 0)
		{
			transGrp.gameObject.SetActive(false);
			return;
		}
		transGrp.gameObject.SetActive(true);
		UILabel transLabel = transGrp.Find("TransLable").GetComponent<UILabel>();
		if (transGrade > 1)
		{
			transLabel.gameObject.SetActive(false);
		}
		else
		{
			transLabel.gameObject.SetActive(true);
			transLabel.text = Manager.UI.Util.UIText("UI_TRANS_16");
		}
		List<GameObject> transIcons = new List<GameObject>();
		transIcons.Add(transGrp.Find("TransIcon1").gameObject);
		transIcons.Add(transGrp.Find("TransIcon2").gameObject);
		transIcons.Add(transGrp.Find("TransIcon3").gameObject);
		// Lights the first transGrade icons, so grade 2 shows icons 1 and 2; any grade of 3 or
		// more lights all three.
		for (int i = 0; i < transIcons.Count; i++)
		{
			if (i < transGrade)
			{
				transIcons[i].SetActive(true);
			}
			else
			{
				transIcons[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Assigns the weapon to the character, notifies the panel manager, then redraws so the equip
	/// and unequip buttons swap.
	/// </summary>
	private void EquipWeapon(GameObject go)
	{
		Manager.UI.Data.Unit[this.charIdx].Base.SetWeapon(this.weaponIdx);
		Manager.UI.Panel.EquipWeapon(this.weaponIdx);
		this.SetInfo(false);
	}

	private void ClosePanel(GameObject go)
	{
		base.EndPanel();
	}

	private void AniTweenClear()
	{
		this.mainPanel.GetComponent<TweenScale>().onFinished.Clear();
	}

	/// <summary>
	/// Clears earlier finish callbacks before adding finishFun, so only the named method on this
	/// panel runs when the forward tween ends.
	/// </summary>
	private void OpenTweenAni(string finishFun)
	{
		this.AniTweenClear();
		if (finishFun != null)
		{
			this.mainPanel.GetComponent<TweenScale>().onFinished.Add(new EventDelegate(this, finishFun));
		}
		this.mainPanel.GetComponent<TweenScale>().PlayForward();
	}

	/// <summary>
	/// Plays the scale tween in reverse, then deactivates the panel and ends it once the tween
	/// finishes.
	/// </summary>
	private void CloseTweenAni()
	{
		this.AniTweenClear();
		this.mainPanel.GetComponent<TweenScale>().onFinished.Add(new EventDelegate(delegate
		{
			base.transform.gameObject.SetActive(false);
			base.EndPanel();
		}));
		this.mainPanel.GetComponent<TweenScale>().PlayReverse();
	}
}
