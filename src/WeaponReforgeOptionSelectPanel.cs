/*
 * Shows the mileage-based option picker for one weapon. Init takes the weapon index, apply type,
 * current stat and a selection callback. SetData then fills the mileage and current-stat labels,
 * and SetOptionList rebuilds one pooled list item per option group that fits the weapon. Clicking
 * an item records its group id in selectedGroupId and highlights it. The reset button hands that
 * id to the callback only when the user's mileage reaches the table cost and a group has been
 * picked. Grade 6 weapons read the holy mileage record and the holy cost constant instead of the
 * normal ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App;
using App.UI;
using App.Enum;
using Core.Utils;
using Core.BigInt;

public class WeaponReforgeOptionSelectPanel : TSBasePanel {
	// Local Member Fields ==============================================
	// Nested Types ----------------------------------------------------
	public class ReforgeOptionGroup {
		/// <summary>
		/// One entry per distinct OptGroup; passiveId is the ArmsPassiveID of the first table row
		/// seen for that group.
		/// </summary>
		public int		groupId;
		public int		passiveId;
	}

	// Member Fields ---------------------------------------------------
	[SerializeField] private UIButton		buttonClose = null;
	[SerializeField] private UIButton		buttonReset = null;
	[SerializeField] private UISprite		iconMileage = null;
	[SerializeField] private UISprite		iconCostMileage = null;
	[SerializeField] private UILabel		labelCurMileage = null;
	[SerializeField] private UILabel		labelCost = null;
	[SerializeField] private UILabel		labelCurStat = null;
	[SerializeField] private GameObject		coverObjButtonReset = null;
	[SerializeField] private UIGrid			itemGrid = null;

	/// <summary>
	/// Set to 1 by the first Init, so SetEvents runs once per instance while Init may run on each
	/// opening.
	/// </summary>
	private int						isInit;
	private List<ReforgeOptionGroup>	optionList = new List<ReforgeOptionGroup>();
	private int						weaponIdx;
	private Stats					curStats;
	private WEAPON_APPLY			applyType;
	private List<WeaponReforgeOptionListItem>	itemList = new List<WeaponReforgeOptionListItem>();
	private Action<int>				onClick;
	/// <summary>
	/// 0 means nothing is picked; Init resets it so each opening starts without a selection, and
	/// OnClickBtnReset treats any value of 0 or less as no choice.
	/// </summary>
	private int						selectedGroupId;
	private bool					isHoly;

	// Public Member Methods -------------------------------------------
	// Unity Methods ------------------------------------------------------
	// Local Member Methods ----------------------------------------------
	// UI Event Methods ---------------------------------------------------
	public override void Init(UI_PANEL panel, params object[] data) {
		base.Init(panel, data);
		
		if (this.isInit.Equals(0)) {
			this.isInit = 1;
			this.SetEvents();
		}
		
		// data must hold, in order, the weapon index, a WEAPON_APPLY, a Stats and an Action<int>;
		// a shorter array or other types make these casts throw.
		this.weaponIdx = (int)data[0];
		this.applyType = (WEAPON_APPLY)data[1];
		this.curStats = (Stats)data[2];
		this.onClick = (Action<int>)data[3];

		// Grade 6 marks a holy weapon, which switches the icons, the mileage record and the cost
		// constant in SetData and IsEnoughMileage.
		this.isHoly = Singleton<Table.Manager>.Inst.Reader.Arms[this.weaponIdx].Grade == 6;

		this.selectedGroupId = 0;
		
		this.SetData();
	}

	// Local Methods -------------------------------------------------
	private void SetData() {
		// Defaults to "0" when the user has no mileage record, so the label shows 0 and the reset
		// button stays covered unless the cost constant is 0 or less.
		string curMileage = "0";
		if (this.isHoly) {
			this.iconMileage.spriteName = "icon_weapon_rework_03";
			this.iconCostMileage.spriteName = "icon_weapon_rework_03";

			var mileage = Global.Data.User.HolyWeaponReforgeMileage;
			if (mileage != null) {
				curMileage = mileage.count;
			}
		}
		else {
			this.iconMileage.spriteName = "icon_weapon_rework_02";
			this.iconCostMileage.spriteName = "icon_weapon_rework_02";

			var mileage = Global.Data.User.WeaponReforgeMileage;
			if (mileage != null) {
				curMileage = mileage.count;
			}
		}
		// The count is held as a string; Convert.ToInt32 throws if it is not integer text within
		// int range.
		int costMileage = Convert.ToInt32(curMileage);
		int mileageMax = (int)Singleton<Table.Manager>.Inst.Reader.CONST[this.isHoly ? "Craft_Cost_Holy_Mileage" : "Craft_Cost_Mileage"].Value;

		// The user's current count goes to labelCurMileage and the required table amount to
		// labelCost, both with group separators, e.g. 12500 shows as "12,500" in an English
		// culture.
		this.labelCurMileage.text = costMileage.ToString("n0");
		this.labelCost.text = mileageMax.ToString("n0");

		this.coverObjButtonReset.SetActive(!this.IsEnoughMileage());

		int weaponLv = Global.Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Level;
		int weaponGrade = Global.Manager.UI.Data.Weapon.items[this.weaponIdx].Base.Grade;
		int reforgeCount = Global.Manager.UI.Data.Weapon.items[this.weaponIdx].Base.ReforgeCount;

		string statName = Global.Manager.UI.Data.StatsName[curStats.Target][curStats.Type];

		// The value depends on the weapon's current level, grade and reforge count from the UI
		// weapon data, so it reflects the weapon as it is when the panel opens.
		float statValue = curStats.GetValue(this.weaponIdx, weaponLv, weaponGrade, reforgeCount);
		
		string statValueString = "-";
		// BUSTER_SEC is formatted as a float; every other stat type is converted to BigInteger
		// before formatting.
		if (curStats.Type == STATS.BUSTER_SEC) {
			statValueString = Global.Manager.UI.Data.GetStatsStringFloat(curStats.Target, curStats.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, statValue, false);
		}
		else {
			statValueString = Global.Manager.UI.Data.GetStatsString(curStats.Target, curStats.Type, App.UI.Data.STATS_UNIT_TYPE.WEAPON, (BigInteger)statValue, false);
		}

		string curStatText = string.Format("{0} {1}", Global.Manager.UI.Util.UIText(statName), statValueString);
		// EQUIP prefixes the line with the UI_Arm_03 text, and any other apply type uses
		// UI_Arm_04, the same pair the info list group picks by EquipPossess.
		if (this.applyType == WEAPON_APPLY.EQUIP) {
			this.labelCurStat.text = string.Format("[{0}] {1}", Global.Manager.UI.Util.UIText("UI_Arm_03"), curStatText);
		}
		else {
			this.labelCurStat.text = string.Format("[{0}] {1}", Global.Manager.UI.Util.UIText("UI_Arm_04"), curStatText);
		}

		this.SetOptionList();
	}

	/// <summary>
	/// Recomputes from current user data on each call instead of caching, so the reset click checks
	/// the mileage at click time.
	/// </summary>
	private bool IsEnoughMileage() {
		string curMileage = "0";
		if (this.isHoly) {
			var mileage = Global.Data.User.HolyWeaponReforgeMileage;
			if (mileage != null) {
				curMileage = mileage.count;
			}
		}
		else {
			var mileage = Global.Data.User.WeaponReforgeMileage;
			if (mileage != null) {
				curMileage = mileage.count;
			}
		}
		int costMileage = Convert.ToInt32(curMileage);
		int mileageMax = (int)Singleton<Table.Manager>.Inst.Reader.CONST[this.isHoly ? "Craft_Cost_Holy_Mileage" : "Craft_Cost_Mileage"].Value;

		return costMileage >= mileageMax;
	}

	// 화살표에서 나와야 할 재련옵션 리스트 
	private void SetOptionList() {
		// 조건에 부합하는 리스트를 뽑고
		this.optionList.Clear();

		// Rows pass when their RealGrade equals the weapon's and ExclusiveChar is 0 or the weapon
		// Type plus 1000, e.g. a Type 3 weapon accepts rows with ExclusiveChar 0 or 1003.
		var weaponData = Singleton<Table.Manager>.Inst.Reader.Arms[this.weaponIdx];

		var iter = Singleton<Table.Manager>.Inst.Reader.ReforgeOptRate.GetEnumerator();
		while (iter.MoveNext()) {
			var data = iter.Current.Value;

			// 현재 장비의 등급과 동일하면서
			if (data.RealGrade == weaponData.RealGrade) {

				// 캐릭터 제한이 없거나 본인이면!
				if (data.ExclusiveChar == 0 || data.ExclusiveChar == weaponData.Type + 1000) {
				
					// 그룹에 추가해준다.
					bool exist = false;
					// This linear scan keeps only the first row of each OptGroup, so groups appear
					// in the order the enumerator first yields them, and later rows of a group and
					// their passive ids are dropped.
					for (int i = 0; i < this.optionList.Count; ++i) {
						if (this.optionList[i].groupId == data.OptGroup) {
							exist = true;
							break;
						}
					}
					if (!exist) {
						var item = new ReforgeOptionGroup() { 
							groupId = data.OptGroup, 
							passiveId = data.ArmsPassiveID
						};
						this.optionList.Add(item);
					}
				}
			}
		}
		iter.Dispose();

		// 세팅
		this.itemList.ForEach(statsItem => {
			SimplePool.Despawn(statsItem.gameObject);
		});
		// The ForEach above returned every previous item to SimplePool; clearing afterwards drops
		// those references before new items are spawned.
		this.itemList.Clear();


		for (int i = 0; i < this.optionList.Count; i++) {
			var item = CreateWeaponReforgeOptionListItem();
			// Each item gets OnClickOptionListItem, so the selection is tracked on this panel
			// rather than in the items.
			item.Init(this.weaponIdx, this.optionList[i].groupId, this.optionList[i].passiveId, OnClickOptionListItem);
			this.itemList.Add(item);
		}

		// Reposition lays the children out in sibling order, which
		// CreateWeaponReforgeOptionListItem sets to follow optionList.
		this.itemGrid.Reposition();
	}

	private WeaponReforgeOptionListItem CreateWeaponReforgeOptionListItem() {
		var prefab = (GameObject)Resources.Load("UI/Weapon/WeaponReforgeOptionListItem");
		var go = SimplePool.Spawn(prefab, Vector3.zero, Quaternion.identity);
		var item = go.GetComponent<WeaponReforgeOptionListItem>();
		// worldPositionStays false keeps the prefab's local layout under the grid, and
		// SetAsLastSibling makes grid order follow spawn order.
		item.transform.SetParent(this.itemGrid.transform, false);
		item.transform.SetAsLastSibling();
		item.gameObject.SetActive(true);
		return item;
	}

	private void OnClickOptionListItem(int groupId) {
		this.selectedGroupId = groupId;

		// Every item is updated, so a previously selected item is cleared and only items whose
		// GroupId equals the clicked id show as selected.
		for (int i = 0; i < this.itemList.Count; ++i) {
			this.itemList[i].SetSelected(this.selectedGroupId == this.itemList[i].GroupId);
		}
	}


	// Event Methods ------------------------------------------------------
	private void SetEvents() {
		EventDelegate.Add(this.buttonClose.onClick, this.OnClickBtnClose);
		EventDelegate.Add(this.buttonReset.onClick, this.OnClickBtnReset);
	}

	// Button Event Methods -----------------------------------------------
	private void OnClickBtnClose() {
		this.EndPanel();
	}

	private void OnClickBtnReset() {
		// Short mileage returns silently here; the cover object set in SetData is the only visible
		// sign.
		if (!this.IsEnoughMileage()) {
			return;
		}
		
		// With no group picked, a popup with the UI_ETC_140 title and the UI_REFORGE_026 message
		// is shown instead of calling back.
		if (this.selectedGroupId <= 0) {
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText("UI_REFORGE_026"));
			return;
		}

		// The panel does not close itself here; whatever follows the callback is left to the
		// caller.
		if (this.onClick != null) {
			this.onClick(this.selectedGroupId);
		}
	}
}
