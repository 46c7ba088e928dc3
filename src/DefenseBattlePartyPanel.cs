/*
 * Lets the player arrange a front and a back line-up of owned characters for the defense battle,
 * then save it or enter the battle. Init copies the saved line-ups into frontLines and backLines,
 * which hold character indexes where 0 or less marks an empty spot, and then SetData draws the
 * start wave, the timer, the slots, the character list and the ticket counts. Callbacks from the
 * slots and the list items edit those two arrays and redraw through SetSlots. selectedCharIdx
 * holds the character picked for a swap. Confirm and Go write the arrays back to the user data.
 * UpdateTime repeats every ten seconds while the panel is enabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TBL;
using TBL.Data;
using App.Enum;
using App.Net;

public class DefenseBattlePartyPanel : TSBasePanel {
	[SerializeField] UIButton buttonClose = null;
	[SerializeField] UIButton buttonConfirm = null;
	[SerializeField] UIButton buttonGo = null;
	[SerializeField] UIButton btnRank = null;
	[SerializeField] UIButton btnHelp = null;
	
	[SerializeField] DefenseBattlePartySlot[] frontSlots = null;
	[SerializeField] DefenseBattlePartySlot[] backSlots = null;
	[SerializeField] UIGrid itemGrid = null;
	[SerializeField] UILabel labelFrontNums = null;
	[SerializeField] UILabel labelBackNums = null;
	[SerializeField] UILabel labelStartWave = null;
	[SerializeField] UILabel labelTime = null;
	
	[SerializeField] EnterSkillInfo enterSkillInfo = null;
	/// <summary>
	/// Shows the name, role and mine skill of the character most recently added to or removed from
	/// the party.
	/// </summary>
	[Serializable] public class EnterSkillInfo {
		[SerializeField] GameObject go = null;
		[SerializeField] UISprite icon = null;
		[SerializeField] UILabel labelName = null;
		[SerializeField] UILabel labelRole = null;
		[SerializeField] UILabel labelSkill = null;
		
		public void SetActive(bool b) {
			go.SetActive(b);
		}
		
		public void SetData(int char_idx) {
			// An index of 0 or below leaves the labels unchanged, so the old text stays behind the
			// hidden object.
			if(0 >= char_idx) {	return;	}
			
			labelName.text = Table.Manager.Inst.Reader.Character[char_idx].Name;
			// The second argument is true when the character is not in the user's inventory.
			icon.spriteName = Global.Manager.UI.Util.GetCharcterIcon(char_idx, !Global.Data.User.CharacterInven.ContainsKey(char_idx));
			labelRole.text = Table.Manager.Inst.Reader.Character[char_idx].MineRole;
			
			// The skill text is the Description of the Active entry whose SeqNo equals the
			// character's MineSkill, and it stays empty if no entry matches.
			int act_seq_no = Table.Manager.Inst.Reader.Character[char_idx].MineSkill;
			List<TBL.Data.CActive> act_list = Table.Manager.Inst.GenData.Active[char_idx];
			labelSkill.text = string.Empty;
			for(int i=0; i<act_list.Count; i++) {
				if(act_list[i].SeqNo == act_seq_no) {
					labelSkill.text = act_list[i].Description;
					break;
				}
			}
			
		}
	}
	
	[SerializeField] UILabel labelMineTicketAmount = null;				// 광산 티켓 보유량
	[SerializeField] UILabel labelMineRevivalTicketAmount = null;	// 광산 즉시 부활 티켓 보유량
	[SerializeField] UILabel labelMineTicketTimer = null;					// 광산 티켓 타이머
	[SerializeField] UILabel labelMineRevivalTicketTimer = null;	// 광산 즉시 부활 티켓 타이머
	[SerializeField] UIButton buttonBuyMineTicket = null;				// 광산 티켓 구매
	[SerializeField] UIButton buttonBuyMineRevivalTicket = null;	// 광산 즉시 부활 티켓 구매
	[SerializeField] GameObject btnGoBattleDisabledObj = null;
	
	/// <summary>
	/// Guards SetEvents so the button handlers are registered once, even though Init runs each time
	/// the panel opens.
	/// </summary>
	private int isInit = 0;
	public int SelectedCharIdx {	get { return selectedCharIdx;	}	}
	
	/// <summary>
	/// There is one entry per spot, sized by the CONST value Mine_BattleEntryMembers. Each value is
	/// a character index, and 0 means empty.
	/// </summary>
	private int[] frontLines;
	private int[] backLines;
	/// <summary>
	/// Character whose slot is focused for a swap. 0 means no selection.
	/// </summary>
	private int selectedCharIdx;
	
	private List<DgPartyListItem> characterItemList = new List<DgPartyListItem>();
	private DateTime genPvPStartTime;
	private DateTime genPvPEndTime;
	/// <summary>
	/// Hour in which the PvP window was last computed. 99 never equals a clock hour, so the first
	/// UpdateTime always computes it.
	/// </summary>
	private int genPvPEndHour = 99;
	
	
	public override void Init(UI_PANEL panel, params object[] data) {
		base.Init(panel, data);
		if(0 == isInit) {
			isInit = 1;
			SetEvents();
		}
		
		// The arrays are rebuilt on every Init, so edits that were never confirmed are dropped
		// when the panel reopens.
		frontLines = new int[(int)Table.Manager.Inst.Reader.CONST["Mine_BattleEntryMembers"].Value];
		backLines = new int[(int)Table.Manager.Inst.Reader.CONST["Mine_BattleEntryMembers"].Value];
		selectedCharIdx = 0;
		
		int cnt = 0;
		// Copies the saved entries by position, and a null entry becomes 0, the empty marker.
		Global.Data.User.DefenseBattleFrontLines.ForEach((i) => {
			frontLines[cnt] = (i != null) ? i.idx : 0;
			++cnt;
		});

		 cnt = 0;
		Global.Data.User.DefenseBattleBackLines.ForEach((i) => {
			backLines[cnt] = (i != null) ? i.idx : 0;
			++cnt;
		});
		
		SetData();
		enterSkillInfo.SetActive(false);
		
		// The first repeat comes after ten seconds; SetData has already run UpdateTime once, so
		// the labels are filled at once.
		InvokeRepeating("UpdateTime", 10.0f, 10.0f);
	}
	
	void OnDisable () {
		// Stops the repeating update while the panel is hidden; Init starts it again.
		CancelInvoke("UpdateTime");
	}
	
	
	///<summary>에셋 정보 업데이트</summary>
	public override void UpdateAsset(ASSET type) {
		base.UpdateAsset(type);
		
		UpdateAssets(type);
	}
	/// <summary>
	/// The buy button is hidden once BuyCount reaches BuyMax of ContentPrice entry 11. For example,
	/// with BuyMax 3 and BuyCount 3, isMax is true and the button is hidden.
	/// </summary>
	private void UpdateAssets(ASSET type) {
		switch(type) {
			case ASSET.MINE_TICKET:
				labelMineTicketAmount.text = string.Format("{0}/{1}", Global.Data.User.MineTicket.Count, Global.Data.User.MineTicket.Max);
				
				bool isMax = Global.Data.User.MineTicket.BuyCount >= Table.Manager.Inst.Reader.ContentPrice[11].BuyMax;
				buttonBuyMineTicket.gameObject.SetActive(0 == (isMax ? 1 : 0));
				
				break;
			case ASSET.MINE_REVIVAL:
				labelMineRevivalTicketAmount.text = string.Format("{0}/{1}", Global.Data.User.MineRevivalTicket.Count, Global.Data.User.MineRevivalTicket.Max);
				break;
		}
	}
	
	//UI데이터들 읽어들인후 스트링으로 변환하여 UI일 표시하도록 한다.
	void SetData() {
		UpdateTime();
		SetStartWaveInfo();
		SetSlots();
		SetCharacterList();
		
		UpdateAssets(ASSET.MINE_TICKET);
		UpdateAssets(ASSET.MINE_REVIVAL);
	}
	
	void SetStartWaveInfo () {
		// Uses the saved wave idx when it is positive, otherwise the start wave from
		// DefenseBattleUtil.
		var mineData = Global.Data.User.DefenseBattleInfo;
		
		if(mineData != null && mineData.idx > 0) {
			labelStartWave.text = string.Format(Global.Manager.UI.Util.UIText("UI_DefMod_010"), mineData.idx);
		} else {
			labelStartWave.text = string.Format(Global.Manager.UI.Util.UIText("UI_DefMod_010"), DefenseBattleUtil.GetStartWaveIdx());
		}
	}
	
	/// <summary>
	/// Re-inits every slot from the arrays, rebinds the callbacks and reapplies the focus, then
	/// counts the filled spots. For example, front [12,0,7] with the constant 3 shows "2/3".
	/// </summary>
	void SetSlots() {
		int cnt;
		
		cnt = 0;
		// Slot number cnt reads the array entry at the same position, so slot order matches array
		// order.
		Array.ForEach(frontSlots, (DefenseBattlePartySlot i) => {
			i.Init(frontLines[cnt]);
			i.RemovePartyList = RemovePartyList;
			i.ChangePartyList = ChangePartyList;
			i.SetFocus(selectedCharIdx);
			++cnt;
		});
		
		cnt = 0;
		Array.ForEach(backSlots, (DefenseBattlePartySlot i) => {
			i.Init(backLines[cnt]);
			i.RemovePartyList = RemovePartyList;
			i.ChangePartyList = ChangePartyList;
			i.SetFocus(selectedCharIdx);
			++cnt;
		});
		
		int f_cur = 0;
		EnumerableExtensions.ForEach(frontLines, (int i) => {
			if(0 < i) {
				++f_cur;
			}
		});
		
		int b_cur = 0;
		EnumerableExtensions.ForEach(backLines, (int i) => {
			if(0 < i) {
				++b_cur;
			}
		});
		
		labelFrontNums.text = string.Format("{0}/{1}", f_cur, (int)Table.Manager.Inst.Reader.CONST["Mine_BattleEntryMembers"].Value);
		labelBackNums.text = string.Format("{0}/{1}", b_cur, (int)Table.Manager.Inst.Reader.CONST["Mine_BattleEntryMembers"].Value);
		// The Go button is covered while the front line is empty or no mine ticket is left.
		btnGoBattleDisabledObj.SetActive(!IsReadyFrontBattleDeck() || Global.Data.User.MineTicket.Count <= 0);
	}
	
	//캐릭터 리스트
	void SetCharacterList() {
		characterItemList.ForEach((DgPartyListItem i) => {
			Core.Utils.SimplePool.Despawn(i.gameObject);
		});
		characterItemList.Clear();
		
		foreach (KeyValuePair<string, App.Net.Character> a in Global.Data.User.CharacterInven) {
			DgPartyListItem charItem = CreateListItem();
			charItem.isSelectItem = (x) => { return IsSelectItem(x); };
			charItem.AddPartyList = (x) => { AddPartyList(x); };
			charItem.RemovePartyList = (x) => { RemovePartyList(x); };
			charItem.OnClickPartyItem = (x) => { ClickPartyItem(x); };
			charItem.Init(a.Value.idx, DefenseBattleUtil.IsTodayBonusChar(a.Value.idx));
			
			characterItemList.Add(charItem);
		}
		
		itemGrid.Reposition();
	}

	/// <summary>
	/// Loads the prefab on each call and spawns it from SimplePool. It is attached under the grid
	/// without keeping its world position and placed last, so Reposition lays the items out in
	/// inventory order.
	/// </summary>
	private DgPartyListItem CreateListItem () {
		GameObject obj = (GameObject)Resources.Load ("UI/Dungeon/DGPartyListItem");
		DgPartyListItem charItem = Core.Utils.SimplePool.Spawn (obj, Vector3.zero, Quaternion.identity).GetComponent<DgPartyListItem>();
		
		charItem.transform.SetParent(itemGrid.transform, false);
		charItem.transform.SetAsLastSibling ();
		charItem.gameObject.SetActive (true);
		
		return charItem;
	}
	
	/// <summary>
	/// True when idx sits in any spot of either line.
	/// </summary>
	private bool IsSelectItem(int idx) {
		for(int i=0;i<frontLines.Length;i++) {
			if(idx == frontLines[i]) { return true; }
		}
		
		for(int i=0;i<backLines.Length;i++) {
			if(idx == backLines[i]) { return true; }
		}
		
		return false;
	}
	
	/// <summary>
	/// Puts idx in the first empty front spot, or failing that the first empty back spot. For
	/// example, front [5,0,0] becomes [5,idx,0]. When both lines are full only the skill info
	/// changes.
	/// </summary>
	private void AddPartyList(int idx) {
		enterSkillInfo.SetActive(idx > 0 );
		enterSkillInfo.SetData (idx);
		
		for(int i=0;i<frontLines.Length;i++) {
			if(0 >= frontLines[i]) {
				frontLines[i] = idx;
				DgPartyListItem i_Item = GetPartyListItem(idx);
				// Refreshes the list item so it reflects the new membership.
				if(null != i_Item) { i_Item.ResetListItem(); }
				SetSlots();
				SetFocus (0);
				return;
			}
		}
		
		for(int i=0;i<backLines.Length;i++) {
			if(0 >= backLines[i]) {
				backLines[i] = idx;
				DgPartyListItem i_Item = GetPartyListItem(idx);
				if(null != i_Item) { i_Item.ResetListItem(); }
				SetSlots();
				SetFocus(0);
				return;
			}
		}
	}
	
	/// <summary>
	/// Empties the first spot holding idx, searching the front line before the back line. The skill
	/// info then shows the removed character.
	/// </summary>
	private void RemovePartyList(int idx) {
		enterSkillInfo.SetActive(idx > 0);
		enterSkillInfo.SetData(idx);
		
		for(int i=0;i<frontLines.Length;i++) {
			if(idx == frontLines[i]) {
				frontLines[i] = 0;
				DgPartyListItem i_Item = GetPartyListItem(idx);
				if(null != i_Item) { i_Item.ResetListItem(); }
				SetSlots();
				SetFocus(0);
				return;
			}
		}
		
		for(int i=0;i<backLines.Length;i++) {
			if(idx == backLines[i]) {
				backLines[i] = 0;
				DgPartyListItem i_Item = GetPartyListItem(idx);
				if(null != i_Item) { i_Item.ResetListItem(); }
				SetSlots();
				SetFocus(0);
				return;
			}
		}
	}
	
	/// <summary>
	/// Swaps the selected character with whatever occupies slot tar_slot. Back slots are searched
	/// after front slots, so a back match overrides a front one. If the target slot is empty, the
	/// selected slot becomes empty through SetData(0).
	/// </summary>
	private void ChangePartyList(int tar_slot) {
		if(0 >= selectedCharIdx) {	return;	}
		
		DefenseBattlePartySlot i_selected = null;
		DefenseBattlePartySlot i_target = null;
		
		for(int i=0;i<frontSlots.Length;i++) {
			if(frontSlots[i].CharIdx == selectedCharIdx) {
				i_selected = frontSlots[i];
				break;
			}
		}
		
		for(int i=0;i<backSlots.Length;i++) {
			if(backSlots[i].CharIdx == selectedCharIdx) {
				i_selected = backSlots[i];
				break;
			}
		}
		
		for(int i=0;i<frontSlots.Length;i++) {
			if(frontSlots[i].SlotIdx == tar_slot) {
				i_target = frontSlots[i];
				break;
			}
		}
		for(int i=0;i<backSlots.Length;i++) {
			if(backSlots[i].SlotIdx == tar_slot) {
				i_target = backSlots[i];
				break;
			}
		}
		
		// The arrays are rebuilt from the slots after the swap, because SetData changes only the
		// slots.
		if(null != i_selected && null != i_target) {
			i_selected.SetData(i_target.CharIdx);
			i_target.SetData(selectedCharIdx);
			SetFocus(0);
			
			int cnt;
			cnt = 0;
			Array.ForEach(frontSlots, (DefenseBattlePartySlot i) => {
				frontLines[cnt] = i.CharIdx;
				++cnt;
			});
			
			cnt = 0;
			Array.ForEach(backSlots, (DefenseBattlePartySlot i) => {
				backLines[cnt] = i.CharIdx;
				++cnt;
			});
		}
	}
	
	/// <summary>
	/// Handler bound to each list item; it does nothing.
	/// </summary>
	private void ClickPartyItem(bool b) {}
	
	private DgPartyListItem GetPartyListItem(int idx) {
		for(int i=0;i<characterItemList.Count;i++) {
			if(characterItemList[i].NowIdx == idx) {
				return characterItemList[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// The line-up counts as ready when at least one front spot is filled.
	/// </summary>
	private bool IsReadyFrontBattleDeck () {
		int f_cur = 0;
		EnumerableExtensions.ForEach(frontLines, (int i) => {
			if(0 < i) {
				++f_cur;
			}
		});
		return (f_cur > 0);
	}
	
	//------------------------ UI Action ------------------------
	#region 
	
	///<summary>포커스</summary>
	public void SetFocus(int idx) {
		selectedCharIdx = idx;
		
		Array.ForEach(frontSlots, (DefenseBattlePartySlot i) => {
			i.SetFocus(selectedCharIdx);
		});

		Array.ForEach(backSlots, (DefenseBattlePartySlot i) => {
			i.SetFocus(selectedCharIdx);
		});
	}
	
	///<summary>이벤트 등록</summary>
	private void SetEvents() {
		EventDelegate.Add(buttonClose.onClick, OnClickButtonClose);
		EventDelegate.Add(buttonConfirm.onClick, OnClickButtonConfirm);
		EventDelegate.Add(buttonGo.onClick, OnClickButtonGo);
		EventDelegate.Add(buttonBuyMineTicket.onClick, OnClickButtonBuyMineTicket);
		EventDelegate.Add(buttonBuyMineRevivalTicket.onClick, OnClickButtonBuyMineRevivalTicket);
		EventDelegate.Add(btnRank.onClick, OnClickBtnRank);
		EventDelegate.Add(btnHelp.onClick, OnClickBtnHelp);
	}
	
	
	///<summary>이벤트</summary>
	void OnClickButtonClose() {
		EndPanel();
	}
	/// <summary>
	/// Saves both lines, then refreshes the button state of the main defense panel, which must
	/// already be in loadedPanel.
	/// </summary>
	void OnClickButtonConfirm() {
		Global.Data.User.SetDefenseBattleFrontLines(frontLines);
		Global.Data.User.SetDefenseBattleBackLines(backLines);
		
		DefenseBattlePanel i_panel = Global.Manager.UI.Panel.loadedPanel[UI_PANEL.DEFENSE_PANEL].GetComponent<DefenseBattlePanel>();
		i_panel.SetBtnState();
		
		EndPanel();
	}
	
	//광산 입장
	void OnClickButtonGo() {
		// Does nothing without a mine ticket. Otherwise it saves both lines and leaves the entry
		// request to the main defense panel; this panel is not closed here.
		if(Global.Data.User.MineTicket.Count <= 0) {	return;	}
		Global.Data.User.SetDefenseBattleFrontLines(frontLines);
		Global.Data.User.SetDefenseBattleBackLines(backLines);
		
		DefenseBattlePanel i_panel = Global.Manager.UI.Panel.loadedPanel[UI_PANEL.DEFENSE_PANEL].GetComponent<DefenseBattlePanel>();
		i_panel.ReqMineIn();
	}
	
	
	void OnClickButtonBuyMineTicket() {
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_ENTER_TICKET_BUY_PANEL, new Action(OnChangeTickets));
	}
	
	void OnClickButtonBuyMineRevivalTicket() {
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_REVIVAL_TICKET_BUY_PANEL, new Action(OnChangeTickets));
	}
	
	/// <summary>
	/// Called back by the purchase panels, so the counts and the Go cover reflect the new ticket
	/// totals.
	/// </summary>
	void OnChangeTickets() {
		UpdateAssets(ASSET.MINE_TICKET);
		UpdateAssets(ASSET.MINE_REVIVAL);
		btnGoBattleDisabledObj.SetActive(!IsReadyFrontBattleDeck() || Global.Data.User.MineTicket.Count <= 0);
	}
	
	
	void OnClickBtnRank() {
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_RANK_PANEL);
	}

	void OnClickBtnHelp() {
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.DEFENSE_INFO_PANEL);
	}
	
	
	///<summary>10초마다 시간 업데이트</summary>
	void UpdateTime() {
		DateTime current = Global.Utils.ToLocalTime();
		
		if(current.Hour != genPvPEndHour) {
			int valStartTime = (int)Table.Manager.Inst.Reader.CONST["PvP_StartTime"].Value;
			int valMinutes = 60 - (((int)Table.Manager.Inst.Reader.CONST["PvP_Time_Delay"].Value * 2) / 60);  
			
			if(valStartTime == 0) {	valStartTime = 24;	}
		
			// Up to hour valStartTime-1 the window is today, after it the window is tomorrow.
			if(current.Hour <= valStartTime - 1) {
				genPvPStartTime = new DateTime(current.Year, current.Month, current.Day, valStartTime - 1, valMinutes, 0);
				genPvPEndTime = new DateTime(current.Year, current.Month, current.Day, valStartTime - 1, 0, 0).AddHours(1);
			} else {
				DateTime nextDay = current.AddDays(1);
				genPvPStartTime = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, valStartTime - 1, valMinutes, 0);
				genPvPEndTime = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, valStartTime - 1, 0, 0).AddHours(1);
			}
			
			genPvPEndHour = current.Hour;
		}
		
	
		if(current >= genPvPStartTime && current < genPvPEndTime) {
			labelTime.text = Global.Manager.UI.Util.UIText("UI_PVP_011");
		} else {
			// Outside the window the label shows the hours and minutes until the start. At 17:20
			// with a 19:50 start it shows 2 and 30.
			TimeSpan span = genPvPStartTime - current;
			labelTime.text = string.Format(Global.Manager.UI.Util.UIText("UI_DefMod_004"), span.Hours, span.Minutes);
		}
		
		SetMineTicketTimer();
		SetMineRevivalTicketTimer();
		// Goes through UpdateAsset, so the base class handler runs too.
		UpdateAsset(ASSET.MINE_TICKET);
		UpdateAsset(ASSET.MINE_REVIVAL);
	}
	
	private void SetMineTicketTimer() {
		// A positive remainder is shown as a time string; 0 or less shows the UI_ETC_067 text
		// instead.
		long remainSec = Global.Data.User.MineTicket.Remain;
		
		if(remainSec > 0) {
			labelMineTicketTimer.text = Global.Manager.UI.Util.ConvertSecToTimeString(remainSec, 3);
		} else {
			labelMineTicketTimer.text = Global.Manager.UI.Util.UIText("UI_ETC_067");
		}
	}
	
	private void SetMineRevivalTicketTimer() {
		long remainSec = Global.Data.User.MineRevivalTicket.Remain;
		
		if(remainSec > 0) {
			labelMineRevivalTicketTimer.text = Global.Manager.UI.Util.ConvertSecToTimeString(remainSec, 3);
		} else {
			labelMineRevivalTicketTimer.text = Global.Manager.UI.Util.UIText("UI_ETC_067");
		}
	}
	#endregion
	
}
