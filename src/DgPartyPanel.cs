/*
 * Runs the dungeon preparation panel: party slots, key counts and timers, level arrows, the repeat
 * (chain) count, and the start or continue buttons. Init builds the node map once, finds the
 * account-level entry and the dungeon row, and starts a once-per-second coroutine that refreshes
 * the key timer and golden-ticket regeneration; SetData then redraws every widget. dgProgressCount
 * is shared state: SetLevelBtn resets it to the maximum, the up and down arrows move it, and
 * DungeonBegin sends it with a level-up request. The start buttons reach DungeonBegin, which picks
 * a server request, a scene load or a result panel from the dungeon state; OnOpenResp stores the
 * reply and loads the dungeon scene.
 */
using UnityEngine;
using Core.Utils;
using App.Enum;
using App.Game;
using App.Net;
using App.UI;
using TBL;
using TBL.Data;
using Table;
using System;
using System.Collections.Generic;

public class DgPartyPanel : TopMainBasePanel
{
	[SerializeField]
	private UIAssetGroup assetGroupDungeonKey;
	[SerializeField]
	private UIAssetGroup assetGroupDungeonGoldKey;
	[SerializeField]
	private UIButton buttonStartGoldenDungeon;

	/// <summary>
	/// Null until the first Init, which is how Init knows to run its one-time setup.
	/// </summary>
	private Dictionary<string, UnityNode> nodes;
	private CDungeonData item;
	private List<UnityEngine.GameObject> prefabs;
	private App.Net.Dungeon dungeon;
	private List<DgPartyItem> partyItems;
	private int dgProgressMaxCount;
	/// <summary>
	/// Number of runs to chain, kept from 1 up to the lower of the ticket count and
	/// accountLvItem.DungeonCount.
	/// </summary>
	private int dgProgressCount;
	/// <summary>
	/// Row of the highest account level not above the user's PartyLv; its DungeonCount caps the
	/// chain count.
	/// </summary>
	private CAccountLv accountLvItem;
	private DgPartyItem penguinPartyItem;
	private bool isGoldenDungeon;
	/// <summary>
	/// Seconds value compared with Global.Utils.Secs() on every timer tick.
	/// </summary>
	private long goldKeyRegenTime;

	public DgPartyPanel ()
	{
	}

	public override void Init (UI_PANEL panel, params object[] data)
	{
		base.Init (panel, data);

		if (nodes == null) {
			nodes = Global.Manager.UI.Util.GetAllChild (this.transform);

			prefabs = new List<UnityEngine.GameObject> ();
			partyItems = new List<DgPartyItem> ();

			SetEvent ();

			// The normal key group takes its maximum from the Dungeon_Ticket_Max constant, and its
			// buy button opens the key purchase panel.
			this.assetGroupDungeonKey.Init (Singleton<Manager>.Inst.Reader.CONST ["Dungeon_Ticket_Max"].Value, OnClickButtonBuyDungeongKey);

			// The golden key group gets no buy handler.
			this.assetGroupDungeonGoldKey.Init (Singleton<Manager>.Inst.Reader.ContentPrice [14].Max, null);
		}

		this.dgProgressCount = 1;

		this.GetAccountLv ();

		this.dungeon = Global.Data.User.GetDungeon (Global.Data.User.CurrentDungeon);
		this.item = Singleton<Manager>.Inst.Reader.DungeonData [Global.Manager.UI.Data.Dungeon.idx];

		this.ConvertTopBg ();

		// DungeonType 1 marks a golden dungeon, and only the matching key group is shown.
		this.isGoldenDungeon = this.item.DungeonType == 1;
		this.assetGroupDungeonKey.gameObject.SetActive (isGoldenDungeon == false);
		this.assetGroupDungeonGoldKey.gameObject.SetActive (isGoldenDungeon);

		this.goldKeyRegenTime = 0;

		// The timer coroutine is registered under a name with the panel's coroutine manager.
		Global.Manager.UI.Panel.CoroutineManager.Add ("DgPatryPanel_DgTimer", CRDungeonKeyTimer ());

		this.SetData ();
	}

	public void SetData ()
	{
		// The regen time is read before SetDungeonKey so the first drawn count matches it.
		this.goldKeyRegenTime = Global.Data.User.GetGoldDungeonTicketRegenTime ();
		this.SetDungeonKey ();
		this.SetTitle ();
		this.SetSelecterItem ();
		this.SetStartDgBtn ();
		this.SetLevelBtn ();
		this.SetCapacity ();

		this.ConfirmPartySetting ();
	}

	private void GetAccountLv ()
	{
		// A non-null ByteBuffer is taken to mean the row is already set, so the scan runs only
		// once.
		if (accountLvItem.ByteBuffer != null) {
			return;
		}

		var iter = Singleton<Manager>.Inst.Reader.AccountLv.GetEnumerator ();
		// The enumeration is assumed to be in ascending level order. It keeps the last row at or
		// below PartyLv and stops at the first row above it; with levels 1, 5, 10 and PartyLv 7 it
		// keeps 5.
		while (iter.MoveNext ()) {
			var curItem = iter.Current.Value;
			if (curItem.AccountLevel == Global.Data.User.PartyLv
			    || curItem.AccountLevel < Global.Data.User.PartyLv) {
				accountLvItem = iter.Current.Value;	
			} else {
				break;
			}
		}
		iter.Dispose ();
	}

	public void SetCapacity ()
	{
		App.Net.Dungeon curDg = Global.Data.User.Dungeons [Global.Data.User.CurrentDungeon];
		// Shows the joined count against the Char_Slot_Dungeon constant, for example "… : 3 / 4".
		this.nodes ["LBPartyCapacity"].Label.text = Global.Manager.UI.Util.UIText ("UI_ETC_146") + " : " + curDg.Joins.Count + " / " + Singleton<Manager>.Inst.Reader.CONST ["Char_Slot_Dungeon"].Value;



	}

	private void SetTitle ()
	{
		this.nodes ["LBDgName"].Label.text = item.DungeonName;
		this.nodes ["LBDgLevel"].Label.text = Global.Manager.UI.Data.Dungeon.level.ToString ();
	}

	private void SetDungeonKey ()
	{
		if (this.isGoldenDungeon == false) {
			this.assetGroupDungeonKey.Refresh ();
		} else {
			this.assetGroupDungeonGoldKey.Refresh ();
		}
	}

	private void SetSelecterItem ()
	{
		UIGrid grid = this.nodes ["GOPartyItemGrid"].GameObject.GetComponent<UIGrid> ();

		//이전 선택 비우기
		for (int i = 0; i < partyItems.Count; i++) {
			partyItems [i].Init (0, null);
		}

		List<int> idxList = Global.Manager.UI.Data.SortedCharInven;
		UnityEngine.GameObject prefab;

		int addCnt = 0;
		// Walks SortedCharInven from its end and keeps only joined characters, so slots fill in
		// reverse inventory order.
		for (int i = idxList.Count - 1; i >= 0; i--) {
			//파티내에 존재하지 않는 경우 continue;
			if (this.dungeon.Joins.Contains (idxList [i]) == false) {
				continue;
			}

			// A new prefab and DgPartyItem are created only when there are more joined characters
			// than existing slots; otherwise a slot is reused.
			if (this.partyItems.Count <= addCnt) {
				prefab = Global.Manager.Resource.LoadUiResource ("UI/Dungeon/DgPartyItem");
				Global.Manager.UI.Util.SetChild (this.nodes ["GOPartyItemGrid"].GameObject, prefab);
				DgPartyItem item = new DgPartyItem ();
				item.Init (idxList [i], prefab.transform);
				this.partyItems.Add (item);
			} else {
				this.partyItems [addCnt].Init (idxList [i], null);
			}
			addCnt++;
		}
			
		grid.Reposition ();


		// The helper slot is built once with Helper.Idx and is not refreshed on later calls.
		if (this.penguinPartyItem == null) {
			prefab = Global.Manager.Resource.LoadUiResource ("UI/Dungeon/DgPartyItem");
			Global.Manager.UI.Util.SetChild (this.nodes ["GOPenguinSlot"].GameObject, prefab);

			this.penguinPartyItem = new DgPartyItem ();
			this.penguinPartyItem.Init (Global.Data.User.Helper.Idx, prefab.transform);

		}

	}


	/// <summary>
	/// Adds one selector entry under GOPartySelecter and keeps its object in prefabs.
	/// </summary>
	private void AllocateItem (int charIdx)
	{
		UnityEngine.GameObject prefab = Global.Manager.Resource.LoadUiResource ("UI/Dungeon/DgPartySelecterItem");
		Global.Manager.UI.Util.SetChild (this.nodes ["GOPartySelecter"].GameObject, prefab);

		DgPartySelecterItem item = prefab.GetComponent<DgPartySelecterItem> ();
		item.Init (Global.Manager.UI.Data.Unit [charIdx]);

		this.prefabs.Add (prefab);
	}

	private void SetNextBtn ()
	{
		App.Net.Dungeon dgItem = Global.Manager.UI.Data.Dungeon.dungeon;

		//다음 스테이지 일때
		this.nodes ["GOContinueBtn"].GameObject.SetActive (false);
		this.nodes ["GOIsAbleBtn"].GameObject.SetActive (false);
		this.nodes ["GOIsNotAbleBtn"].GameObject.SetActive (false);
	
		//진행기록 존재
		if (dgItem.State > 0) {
			this.nodes ["GOContinueBtn"].GameObject.SetActive (true);
		} else if (Global.Data.User.DungeonTicket.Count > 0) {
			this.nodes ["GOIsAbleBtn"].GameObject.SetActive (true);
		} else {
			this.nodes ["GOIsNotAbleBtn"].GameObject.SetActive (true);
		}
	}

	private void SetStartDgBtn ()
	{
		App.Net.Dungeon dgItem = Global.Manager.UI.Data.Dungeon.dungeon;

		this.nodes ["GOContinueBtn"].GameObject.SetActive (false);
		this.nodes ["GOIsChainBtn"].GameObject.SetActive (false);

		// A run in progress, or one ended at the last boss, shows only continue and hides the
		// golden start button.
		if ((EDungeonState)dgItem.State == EDungeonState.Progress || (EDungeonState)dgItem.State == EDungeonState.LastBossClear) {
			//이어서 시작하기 State = 1
			this.nodes ["GOContinueBtn"].GameObject.SetActive (true);

			this.buttonStartGoldenDungeon.gameObject.SetActive (false);
		} else {
			//황금 던전이 아닐 경우만 반복 진행
			this.buttonStartGoldenDungeon.gameObject.SetActive (isGoldenDungeon);
			if (isGoldenDungeon == false) 
			{
				this.nodes ["GOIsChainBtn"].GameObject.SetActive (true);


				// When more runs are chained than keys are held, the button reads as a preview
				// instead of a direct start.
				if (dgProgressCount > Global.Data.User.DungeonTicket.Count) {//미리보기
					this.nodes ["LBStartBtn"].Label.text = Global.Manager.UI.Util.UIText ("UI_Dungeon_026");//미리보기
				} else {
					this.nodes ["LBStartBtn"].Label.text = Global.Manager.UI.Util.UIText ("UI_Dungeon_028");//바로 시작
				}

				SetDgKeyUpDownBtn ();
			} 
		}
	}

	//1회 = 1
	//1회 + = 2
	private void SetDgProgressKeyCount (bool isPlus)
	{
		int temp;
		if (isPlus) {
			temp = dgProgressCount + 1;
		} else {
			temp = dgProgressCount - 1;
		}
		// The count never drops below 1. For example, with count 2, 3 keys and DungeonCount 2,
		// pressing up gives 3, which is above the cap, so the count stays 2.
		if (temp <= 0) {
			return;
		}

		if (temp <= Global.Data.User.DungeonTicket.Count) {
			if (temp <= accountLvItem.DungeonCount) {
				dgProgressCount = temp;
			}
		}
	}

	private void SetDgKeyUpDownBtn ()
	{
		//던전티컷 수와 레벨을 비교하여 연속출옹 버튼 위치 설정
		CDungeonData item = Singleton<Manager>.Inst.Reader.DungeonData [Global.Manager.UI.Data.Dungeon.idx];

		int dgCurrentLevel = Global.Manager.UI.Data.Dungeon.level;
		int dgMaxLevel = Global.Manager.UI.Data.Dungeon.dungeon.MaxLevel;
		int dungeonMaxLvl = DungeonUtil.GetDungeonMaxLevel (item);

		// If this dungeon's own MaxLevel differs from the table maximum and the chosen level has
		// reached it, chaining is locked to 1 with both arrows hidden. For example, table max 30,
		// MaxLevel 10 and level 10 give a count of 1.
		if (dungeonMaxLvl != dgMaxLevel && dgCurrentLevel >= dgMaxLevel) {
			this.dgProgressCount = 1;
			this.nodes ["GOChainDownBtn"].GameObject.SetActive (false);
			this.nodes ["GOChainUpBtn"].GameObject.SetActive (false);
			this.nodes ["LBChainCount"].Label.text = dgProgressCount.ToString ();
			return;
		}

		if (dgProgressCount <= 1) {
			this.nodes ["GOChainDownBtn"].GameObject.SetActive (false);
		} else {
			this.nodes ["GOChainDownBtn"].GameObject.SetActive (true);
		}

		if (Global.Data.User.DungeonTicket.Count >= 1) {
			// The up arrow is shown only while the count is below both the key count and the
			// account-level cap.
			if (dgProgressCount < Global.Data.User.DungeonTicket.Count && dgProgressCount < accountLvItem.DungeonCount) {
				this.nodes ["GOChainUpBtn"].GameObject.SetActive (true);
			} else {
				this.nodes ["GOChainUpBtn"].GameObject.SetActive (false);
			}
		} else {
			this.nodes ["GOChainUpBtn"].GameObject.SetActive (false);
		}

		this.nodes ["LBChainCount"].Label.text = dgProgressCount.ToString ();

	}

	private void SetLevelBtn ()
	{
		int curLv = Global.Manager.UI.Data.Dungeon.level;
		int maxLv = Global.Manager.UI.Data.Dungeon.dungeon.MaxLevel;

		this.nodes ["GOLvlDown"].GameObject.SetActive (true);
		this.nodes ["GOLvlUp"].GameObject.SetActive (true);

		// Levels run from 1 to the dungeon's MaxLevel, and each arrow is hidden at its bound.
		if (curLv <= 1) {
			this.nodes ["GOLvlDown"].GameObject.SetActive (false);
		}
		if (curLv >= maxLv) {
			this.nodes ["GOLvlUp"].GameObject.SetActive (false);
		}

		// Every level change resets the chain count to its maximum before the arrows are redrawn.
		this.dgProgressCount = this.GetMaxChainKeyCount ();
		this.SetDgKeyUpDownBtn ();
	}

	/// <summary>
	/// Returns the lower of DungeonCount and the normal key count, or 1 for a golden or locked
	/// dungeon. With DungeonCount 5 and 3 keys it returns 3; with no keys it returns 0.
	/// </summary>
	private int GetMaxChainKeyCount ()
	{
		if (this.isGoldenDungeon) {
			return 1;
		}

		CDungeonData item = Singleton<Manager>.Inst.Reader.DungeonData [Global.Manager.UI.Data.Dungeon.idx];

		int dgCurrentLevel = Global.Manager.UI.Data.Dungeon.level;
		int dgMaxLevel = Global.Manager.UI.Data.Dungeon.dungeon.MaxLevel;
		int dungeonMaxLvl = DungeonUtil.GetDungeonMaxLevel (item);

		if (dungeonMaxLvl != dgMaxLevel && dgCurrentLevel >= dgMaxLevel) {
			return 1;
		}

		int accLv = this.accountLvItem.DungeonCount;
		int ticketCnt = Global.Data.User.DungeonTicket.Count;

		if (ticketCnt >= accLv) {
			return accLv;
		} else {
			return ticketCnt;
		}
	}

	private void SetEvent ()
	{
		UIEventListener.Get (this.nodes ["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
		UIEventListener.Get (this.nodes ["GOContinueBtn"].GameObject).onClick = ClickContinueBtn;
		UIEventListener.Get (this.nodes ["GOLvlDown"].GameObject).onClick = ClickLvlDown;
		UIEventListener.Get (this.nodes ["GOLvlUp"].GameObject).onClick = ClickLvlUpBtn;
		UIEventListener.Get (this.nodes ["GOPartyEdit"].GameObject).onClick = ClickPartySelectPanel;
		UIEventListener.Get (this.nodes ["GOIsChainBtn"].GameObject).onClick = ClickStartBtn;
		UIEventListener.Get (this.nodes ["GOChainUpBtn"].GameObject).onClick = ClickDgKeyUpBtn;
		UIEventListener.Get (this.nodes ["GOChainDownBtn"].GameObject).onClick = ClickDgKeyDownBtn;
		// The golden start button is a UIButton and is bound through EventDelegate instead of
		// UIEventListener.
		EventDelegate.Add (this.buttonStartGoldenDungeon.onClick, this.OnClickButtonStartGoldenDungeon);
	}

	private void OnClickButtonBuyDungeongKey ()
	{
		Global.Manager.UI.Panel.ShowPanel (UI_PANEL.DUNGEON_KEY_BUY_PANEL);
	}

	public override void ClickCloseBtn (UnityEngine.GameObject go)
	{
		Global.Manager.UI.Panel.LoadStageScene ();
	}

	private void ClickContinueBtn (UnityEngine.GameObject go)
	{
		this.nodes ["GOContinueBtn"].SoundPlay.OnApply ();
		Global.Manager.UI.Data.Dungeon.SetDungeonLevel ();

		this.DungeonBegin ();
	}

	private void ClickStartBtn (UnityEngine.GameObject go)
	{
		// With no normal keys, the start button opens the key purchase panel instead of starting.
		if (Global.Data.User.DungeonTicket.Count <= 0) {
			ClickBuyBtn (go);
			return;
		}

		this.nodes ["GOIsAbleBtn"].SoundPlay.OnApply ();
		this.DungeonBegin ();
	}

	private void OnClickButtonStartGoldenDungeon ()
	{
		if (Global.Data.User.GoldDungeonTicket.Count <= 0) {
			//티켓수량이 부족합니다.
			return;
		}

		this.nodes ["GOIsAbleBtn"].SoundPlay.OnApply ();
		this.DungeonBegin ();
	}

	private void ClickDgKeyUpBtn (UnityEngine.GameObject go)
	{
		SetDgProgressKeyCount (true);
		SetStartDgBtn ();
	}

	private void ClickDgKeyDownBtn (UnityEngine.GameObject go)
	{
		SetDgProgressKeyCount (false);
		SetStartDgBtn ();
	}

	/// <summary>
	/// The branch depends on the stored state. None sends an open request with the current joins.
	/// Progress loads the scene so the battle can be restored. Passed states send a level-up
	/// request. LastBossClear shows the chain result panel. Any other state only logs.
	/// </summary>
	private void DungeonBegin ()
	{
		switch ((EDungeonState)Global.Manager.UI.Data.Dungeon.dungeon.State) {
		case EDungeonState.None:
			DungeonOpen.Req req = new DungeonOpen.Req ();
			req.idx = Global.Manager.UI.Data.Dungeon.idx;
			req.joins = Global.Data.User.Dungeons [Global.Data.User.CurrentDungeon].Joins;
			Singleton<ApiTrans>.Inst.AddWaitQueue (req, OnOpenResp);

			break;

		case EDungeonState.Progress:
		//게임씬으로 보내고 접속하여 게임 진행상태를 받아와서 복구시킴
			Global.Manager.UI.Panel.LoadScene ("Dungeon");
			break;

		case EDungeonState.PassedWMidBoss:
		case EDungeonState.PassedNotBoss:
			DungeonLevelUp.Req levelUpReq = new DungeonLevelUp.Req ();
			levelUpReq.idx = Global.Manager.UI.Data.Dungeon.idx;
			levelUpReq.joins = Global.Data.User.Dungeons [Global.Data.User.CurrentDungeon].Joins;

			// continueCnt is set only for chains longer than one run.
			if (dgProgressCount > 1) {
				levelUpReq.continueCnt = dgProgressCount;
			}

			Singleton<ApiTrans>.Inst.AddWaitQueue (levelUpReq, OnOpenResp);
			break;

		//연속 진행 결과 UI 생성
		case EDungeonState.LastBossClear:
			Global.Manager.UI.Panel.ShowPanel (UI_PANEL.DUNGEON_CLEAR_CHAIN_PANEL);
			break;
		}

		AppLogger.Debug ("DungeonBegin : idx:{0}, joins:{1}", Global.Manager.UI.Data.Dungeon.idx, NJson.Encode (Global.Data.User.GetDungeon (Global.Manager.UI.Data.Dungeon.idx).Joins));
	}

	/// <summary>
	/// Handles the replies to both the open request and the level-up request, and decodes them as
	/// DungeonOpen.Ack. An error result throws before decoding, so no user data changes on failure.
	/// </summary>
	private void OnOpenResp (string result, string reply, ReqBase reqBase)
	{
		Singleton<ApiTrans>.Inst.IfErrorThrowException (result);
		DungeonOpen.Ack ack = NJson.Decode<DungeonOpen.Ack> (reply);

		Global.Data.User.CurrentDungeon = ack.dungeon.Index;
		Global.Data.User.Dungeons [ack.dungeon.Index] = ack.dungeon;
		// Ticket counts are replaced only when the reply includes them.
		if (ack.ticket != null) {
			Global.Data.User.DungeonTicket.Set (ack.ticket);
		}
		if (ack.goldTicket != null) {
			Global.Data.User.GoldDungeonTicket.Set (ack.goldTicket);
		}

		Global.Manager.UI.Data.Dungeon.SetDungeonLevel ();

		Global.Manager.UI.Panel.LoadScene ("Dungeon");
	}

	private void ClickBuyBtn (UnityEngine.GameObject go)
	{
		Global.Manager.UI.Panel.ShowPanel (UI_PANEL.DUNGEON_KEY_BUY_PANEL);
	}

	private void ClickLvlDown (UnityEngine.GameObject go)
	{
		if ((Global.Manager.UI.Data.Dungeon.level - 1) > 0) {
			Global.Manager.UI.Data.Dungeon.level--;
		}
		this.SetLevelBtn ();
		this.SetTitle ();
	}

	private void ClickLvlUpBtn (UnityEngine.GameObject go)
	{
		if ((Global.Manager.UI.Data.Dungeon.level + 1) <= Global.Manager.UI.Data.Dungeon.dungeon.MaxLevel) {
			Global.Manager.UI.Data.Dungeon.level++;
		}
		this.SetLevelBtn ();
		this.SetTitle ();
	}

	private void SetTimeCounter ()
	{
		int remain = Global.Manager.UI.Data.Dungeon.TicketRemain ();
		if (remain > 0) {
			// Shows the remaining seconds until the next normal key, or a highlighted text when
			// the remaining time is 0 or less.
			assetGroupDungeonKey.UpdateTimer (Global.Manager.UI.Util.ConvertSecToTimeString (remain, 1) + " " + Singleton<Manager>.Inst.Reader.UIText ["UI_Dungeon_002"].Text);
		} else {
			assetGroupDungeonKey.UpdateTimer ("[FFC300FF]  " + Singleton<Manager>.Inst.Reader.UIText ["UI_ETC_067"].Text + "[-]");
		}

		// Zero means no golden regen time is known. Once the time has passed and tickets are below
		// max, the time moves forward by whole days (86400 s) to the first one in the future and
		// tickets are filled up to max, not by one.
		if (this.goldKeyRegenTime != 0) {
			int maxTicket = Singleton<Manager>.Inst.Reader.ContentPrice [14].Max;

			if (Global.Data.User.GoldDungeonTicket.Count < maxTicket) {
				if (Global.Utils.Secs () > goldKeyRegenTime) {
					long oneDay = (long)new System.TimeSpan (1, 0, 0, 0).TotalSeconds;
					long nextRegenTime = this.goldKeyRegenTime + oneDay;
					while (Global.Utils.Secs () >= nextRegenTime) nextRegenTime += oneDay;
					Global.Data.User.SetGoldDungeonTicketRegenTime (nextRegenTime);
					this.goldKeyRegenTime = Global.Data.User.GetGoldDungeonTicketRegenTime ();
					var regenCount = maxTicket - Global.Data.User.GoldDungeonTicket.Count;
					Global.Data.User.GoldDungeonTicket.AddTicket (regenCount);
				}
			}
		}

		this.SetDungeonKey ();
	}

	private void SetDgKeyCounter ()
	{
		if (this.isGoldenDungeon) {
			return;
		}

		App.Net.Dungeon dgItem = Global.Manager.UI.Data.Dungeon.dungeon;

		// Returns when a run is already in progress, because the continue button owns that state.
		if (dgItem.State > 0) {
			return;
		}

		// The label and arrows are rebuilt only when the chain button goes from hidden to shown,
		// not on every tick.
		if (this.nodes ["GOIsChainBtn"].GameObject.activeSelf) {
			return;
		}

		this.nodes ["GOContinueBtn"].GameObject.SetActive (false);
		this.nodes ["GOIsChainBtn"].GameObject.SetActive (true);

		if (dgProgressCount > Global.Data.User.DungeonTicket.Count) {//미리보기
			this.nodes ["LBStartBtn"].Label.text = Global.Manager.UI.Util.UIText ("UI_Dungeon_026");//미리보기
		} else {
			this.nodes ["LBStartBtn"].Label.text = Global.Manager.UI.Util.UIText ("UI_Dungeon_028");//바로 시작
		}

		SetDgKeyUpDownBtn ();
	}

	System.Collections.IEnumerator CRDungeonKeyTimer ()
	{
		// Loops until the coroutine manager stops it, refreshing the timer and then the chain
		// button once per second.
		while (true) {
			this.SetTimeCounter ();
			this.SetDgKeyCounter ();

			yield return new WaitForSeconds (1.0f);
		}
	}

	public void ClickPartySelectPanel (UnityEngine.GameObject go)
	{
		Global.Manager.UI.Panel.ShowPanel (UI_PANEL.DUNGEON_PARTY_SELECT_PANEL);
	}

	public void ResetDgParty ()
	{
		// Redraws only the party slots, the capacity label and the alert; keys, level and chain
		// count are left as they are.
		this.SetSelecterItem ();
		this.SetCapacity ();
		this.ConfirmPartySetting ();
	}

	public void ConfirmPartySetting ()
	{
		int curCnt = Global.Data.User.Dungeons [Global.Data.User.CurrentDungeon].Joins.Count;
		int charInvenCount = Global.Data.User.CharacterInven.Count;
		int maxCnt = (int)Singleton<Manager>.Inst.Reader.CONST ["Char_Slot_Dungeon"].Value;

		var btnTransform = this.nodes ["GOPartyEdit"].transform;
		// The alert shows while fewer characters have joined than are owned and than slots exist.
		// For example, 2 joined, 5 owned and a limit of 4 shows it, and its tween restarts from
		// the beginning.
		if (curCnt < charInvenCount && curCnt < maxCnt) {
			btnTransform.Find ("AlarmGrp").gameObject.SetActive (true);
			var twe = btnTransform.Find ("AlarmGrp").gameObject.GetComponent<UITweener> ();
			twe.enabled = true;
			twe.ResetToBeginning ();
			twe.PlayForward ();
		} else {
			btnTransform.Find ("AlarmGrp").gameObject.SetActive (false);
		}
	}
}
