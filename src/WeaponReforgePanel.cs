/*
 * Runs one weapon reforge. Init builds the list of distinct passive options the weapon can roll,
 * starts the slot animation group and shows the cost and the player's stone balance. After
 * max-count and balance checks, the reforge button locks the panel through isAction and sends a
 * ReforgeWeapon request. On success, the user data applies the reply and reports a passive id,
 * which is matched to a slot in ReforgeList and played as a win or lose animation. When that
 * animation completes, the panel refreshes, waits one second, opens the result panel and closes.
 * Grade 6 weapons pay in holy stones, others in time stones.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using App;
using App.UI;
using App.Enum;
using App.Net;
using Core;
using Core.Utils;
using Core.BigInt;
using TBL.Data;

public class WeaponReforgePanel : TSBasePanel {
	// Local Member Fields ==============================================
	// Nested Types ----------------------------------------------------

	// Member Fields ---------------------------------------------------
	[SerializeField] private UIButton	btnClose = null;
	[SerializeField] private UIButton	btnHelp = null;
	[SerializeField] private UIButton	btnReforge = null;
	[SerializeField] private UISprite	iconAsset = null;
	[SerializeField] private UISprite	iconCost = null;
	[SerializeField] private UILabel	labelAsset = null;
	[SerializeField] private UILabel	labelReforgeCost= null;
	[SerializeField] private GameObject buttonCoverReforge = null;
	[SerializeField] private WeaponReforgePanelWeaponInfoGroup	weaponInfoGroup = null;
	[SerializeField] private WeaponReforgePanelWeaponStatList	weaponStatList = null;
	[SerializeField] private WeaponReforgePanelAnimationGroup	animationGroup = null;

	private int		isInit;
	private int		charIdx;
	private int		weaponIdx;
	private bool	isHoly;
	private int		reforgeCost;
	/// <summary>
	/// 1 while a request or its animation is in progress; close, help and further reforge clicks
	/// are ignored until it returns to 0.
	/// </summary>
	private int		isAction;
	/// <summary>
	/// Passive id reported by the last reforge, passed on to the result panel.
	/// </summary>
	private int 	latestPassiveIdx;
	List<CArmsPassive> reforgeList = new List<CArmsPassive>();	// 재련에 나와야할 옵션 리스트
	/// <summary>
	/// Read by the animation group and the info list group through the enabled
	/// WEAPON_REFORGE_PANEL, so their slot and label order is this list's order.
	/// </summary>
	public List<CArmsPassive> ReforgeList { get { return reforgeList; } }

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

		// data[0] is the character index and data[1] the weapon index.
		this.charIdx = (int)data[0];
		this.weaponIdx = (int)data[1];

		this.isAction = 0;
		this.weaponInfoGroup.HideInfoList();

		// reforgeList must be filled before animationGroup.Init, which reads ReforgeList from this
		// panel to build its slot names.
		reforgeList = GetPossibleArmsPassivesList();

		this.animationGroup.Init(OnCompleteSlotAnimation);

		this.SetData();		// 기본 데이터 셋팅
	}

	// Local Methods -------------------------------------------------
	private void SetData(bool isResult = false) {
		var weaponData = Singleton<Table.Manager>.Inst.Reader.Arms[this.weaponIdx];
		// Grade 6 selects the holy stone currency for UpdateAsset and OnClickBtnReforge.
		this.isHoly = weaponData.Grade == 6;

		this.weaponInfoGroup.SetInfo(this.weaponIdx);
		// isResult is false when called from Init and true when called from
		// OnCompleteSlotAnimation.
		this.weaponStatList.SetInfo(this.weaponIdx, isResult);

		// Recomputed on each call because the cost depends on the current reforge count, which
		// changes after a reforge.
		this.reforgeCost = this.CalculateCost();
		this.labelReforgeCost.text = this.reforgeCost.ToString("n0");

		this.UpdateAsset();
	}

	private void UpdateAsset() {
		if (!this.isHoly) {
			this.iconAsset.spriteName = "icon_weapon_rework_01";
			this.labelAsset.text = Global.Data.User.Assets[ASSET.TIME_STONE].Value.ToString("n0");
			this.iconCost.spriteName = "icon_weapon_rework_01";
			// The cover shows while the balance is below the cost, so a cost of 0 from
			// CalculateCost never covers the button.
			this.buttonCoverReforge.SetActive(Global.Data.User.Assets[ASSET.TIME_STONE].Value < this.reforgeCost);
		}
		else {
			this.iconAsset.spriteName = "icon_holy_stone_01";
			this.labelAsset.text = Global.Data.User.Assets[ASSET.HOLY_STONE].Value.ToString("n0");
			this.iconCost.spriteName = "icon_holy_stone_01";
			this.buttonCoverReforge.SetActive(Global.Data.User.Assets[ASSET.HOLY_STONE].Value < this.reforgeCost);
		}
	}

	// Event Methods ------------------------------------------------------
	private void SetEvents() {
		EventDelegate.Add(this.btnClose.onClick, this.OnClickBtnClose);
		EventDelegate.Add(this.btnHelp.onClick, this.OnClickBtnHelp);
		EventDelegate.Add(this.btnReforge.onClick, this.OnClickBtnReforge);
	}

	// Button Event Methods -----------------------------------------------
	private void OnClickBtnClose() {
		if (this.isAction.Equals(1)) {
			return;
		}

		this.EndPanel();
	}

	private void OnClickBtnHelp() {
		if (this.isAction.Equals(1)) {
			return;
		}

		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.WEAPON_REFORGE_HELP_PANEL);
	}

	private void OnClickBtnReforge() {
		App.UI.WeaponItem weaponItem = Global.Manager.UI.Data.Weapon.items[this.weaponIdx];
		// A weapon whose count has reached Reforge_Count_Max stops at this
		// check.
		if (weaponItem.Base.ReforgeCount >= (int)Singleton<Table.Manager>.Inst.Reader.CONST["Reforge_Count_Max"].Value) {
			return;
		}

		// This repeats UpdateAsset's balance rule; failing either this check or the max-count
		// check returns without feedback.
		ASSET asset = this.isHoly ? ASSET.HOLY_STONE : ASSET.TIME_STONE;
		if (this.reforgeCost > Global.Data.User.Assets[asset].Value) {
			return;
		}

		this.ReqReforgeWeapon();
	}

	private void ReqReforgeWeapon() {
		if (this.isAction.Equals(1)) {
			return;
		}
		
		// 연타 방지
		this.isAction = 1;

		// 재련정보 리스트 감추기
		this.weaponInfoGroup.HideInfoList();
		
		// 문구 연결중
		Global.Manager.UI.Panel.ShowSmallConnectingPanel();
		
		// Forwards the user-data result to OnCompleteResReforgeWeapon, where 0 unlocks the panel
		// and any other value is treated as the new passive id.
		System.Action<int> callback = (int r) => {
			this.OnCompleteResReforgeWeapon(r);
		};

		var characterData = Singleton<Table.Manager>.Inst.Reader.Arms[this.weaponIdx];

		ReforgeWeapon.Req req = new ReforgeWeapon.Req();
		req.weaponIdx = this.weaponIdx;
		// The server gets the weapon's Type plus 1000 as the character index, the same encoding
		// ExclusiveChar uses in the option filters.
		req.characterIdx = characterData.Type + 1000;

		Singleton<ApiTrans>.Inst.Push(req, (string result, string reply, ReqBase reqBase) => {
			// Only the literal "success" counts; any other result string closes the connecting
			// panel, releases the lock and is shown as a UI text key in an error popup.
			if (result == "success") {
				var res = Core.Utils.NJson.Decode<ReforgeWeapon.Ack>(reply);
				Global.Data.User.WeaponReforge(this.weaponIdx, res, callback);
			}
			else {
				// 실패
				Global.Manager.UI.Panel.EndSmallConnectingPanel();
				this.isAction = 0;
				Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
			}
		});
	}

	private void OnCompleteResReforgeWeapon(int result) {
		if (result == 0) {
			this.isAction = 0;
		}
		else {
			this.OnCompleteWeaponReforge(result);	
		}
	}

	private void OnCompleteWeaponReforge(int latest) {
		this.latestPassiveIdx = latest;
		
		// Non-positive ids stop here without playing an animation.
		if (this.latestPassiveIdx <= 0) {
			return;
		}

		int optGroup = 0;
		bool isTrophy = false;

		// Finds the first ReforgeOptRate row with this passive id; an OptLv of 7 or more plays a
		// win clip, e.g. OptLv 8 gives "win" plus the slot number and OptLv 5 gives "lose".
		var ratetable = Singleton<Table.Manager>.Inst.Reader.ReforgeOptRate.GetEnumerator();
		while (ratetable.MoveNext()) {
			var data = ratetable.Current.Value;
			if (data.ArmsPassiveID == this.latestPassiveIdx) {
				if (data.OptLv >= 7) {
					isTrophy = true;
				}
				optGroup = data.OptGroup;
				break;
			}
		}
		ratetable.Dispose();

		int matchingIdx = 0;
		var table = Singleton<Table.Manager>.Inst.Reader.ArmsPassive[this.latestPassiveIdx];
		// The slot is the position in reforgeList of the entry with the same Target, Type and
		// EquipPossess, the same key GetPossibleArmsPassivesList dedupes on; if none matches, slot
		// 0 is used.
		for (int i = 0; i < this.reforgeList.Count; ++i) {
			var data = this.reforgeList[i];
			
			if (data.Target == table.Target) {
				if (data.Type == table.Type) {
					if (data.EquipPossess == table.EquipPossess) {
						matchingIdx = i;
						break;
					}
				}
			}
		}
		animationGroup.PlayAnimation(matchingIdx, isTrophy);
	}

	private void OnCompleteSlotAnimation() {
		// The connecting panel opened in ReqReforgeWeapon stays up through the animation and is
		// closed here.
		Global.Manager.UI.Panel.EndSmallConnectingPanel();
		
		this.SetData(true);
		Global.Manager.UI.Panel.RefrashWeapon(this.weaponIdx);
		// The coroutine runs on this panel, so the panel's GameObject has to stay active for the
		// one-second wait.
		StartCoroutine (WaitAndShowReforgeResult());
	}

	private IEnumerator WaitAndShowReforgeResult() {
		yield return new WaitForSeconds(1f);
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.WEAPON_REFORGE_RESULT_PANEL, this.weaponIdx, this.latestPassiveIdx);
		// Keeping isAction at 1 makes the buttons ignore clicks while the panel ends.
		this.isAction = 1;
		this.EndPanel();
	}

	private int CalculateCost() {
		// Stays 0 when no row matches, which leaves the reforge button uncovered and lets any
		// balance pass.
		int cost = 0;

		var weaponData = Singleton<Table.Manager>.Inst.Reader.Arms[this.weaponIdx];
		App.UI.WeaponItem weaponItem = Global.Manager.UI.Data.Weapon.items[this.weaponIdx];

		var iter = Singleton<Table.Manager>.Inst.Reader.Reforgable.GetEnumerator();
		while (iter.MoveNext()) {
			var data = iter.Current.Value;

			// Takes the first Reforgable row with the weapon's RealGrade, a ReforgeCount equal to
			// the current count, and trans and enhance requirements at or below Grade and Level.
			// E.g. count 2, Grade 3, Level 40 matches a row with ReforgeCount 2, ReqTransCount 3
			// and ReqEnhanceCount 30, but not one needing level 50.
			if (data.RealGrade == weaponData.RealGrade) {
				if (data.ReforgeCount == weaponItem.Base.ReforgeCount 
					&& data.ReqTransCount <= weaponItem.Base.Grade 
					&& data.ReqEnhanceCount <= weaponItem.Base.Level) {
					
					cost = data.ReqCost;
					break;
				}
			}
		}
		iter.Dispose();

		
		return cost;
	}

	// 패시브 옵션들 세팅
	private List<CArmsPassive> GetPossibleArmsPassivesList() {
		var resultList = new List<CArmsPassive>();

		var weaponData = Singleton<Table.Manager>.Inst.Reader.Arms[this.weaponIdx];

		var iter = Singleton<Table.Manager>.Inst.Reader.ReforgeOptRate.GetEnumerator();
		while (iter.MoveNext()) {
			var data = iter.Current.Value;

			// 현재 장비의 등급과 동일하면서/
			if (data.RealGrade == weaponData.RealGrade) {

				// 캐릭터 제한이 없거나 본인이면!
				if (data.ExclusiveChar == 0 || data.ExclusiveChar == weaponData.Type + 1000) {

					// 동일 옵션이 있는지 체크해본다.
					bool exist = false;
					// Unlike the option select panel, which merges by OptGroup, entries here merge
					// when Type, Target and EquipPossess all match, keeping the first ArmsPassive
					// seen; this order becomes the slot order of the animation.
					var add = Singleton<Table.Manager>.Inst.Reader.ArmsPassive[data.ArmsPassiveID];
					for (int i = 0; i < resultList.Count; ++i) {
						if (resultList[i].Type == add.Type && resultList[i].Target == add.Target){
							if (resultList[i].EquipPossess == add.EquipPossess){
								exist = true;
								break;
							}
						}
					}
					
					// 동일 옵션이 없으면 추가
					if (!exist) {
						resultList.Add(add);
					}
				}
			}
		}
		iter.Dispose();

		return resultList;
	}
}
