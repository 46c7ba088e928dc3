/*
 * Drives a tabbed PvP info panel with four views: deck setup, league ranking, reward tiers and a
 * cycling rules text. Init looks up the node maps once, clears the pending team and calls SetData,
 * which refreshes the league name and icon and then lets SetPanel show the tab held in nowType.
 * Each tab finds its own nodes the first time it is shown, fills a data list, builds a pool of
 * nine item objects once, and then lets EFUIWrapContent rebind those objects through the matching
 * OnInitializeItem callback. The rank and reward tabs load their data through ApiTrans, and the
 * rank tab chains two requests. The rank and rules tabs each run a repeating coroutine, registered
 * by name in the shared CoroutineManager and removed on every tab change and on close.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using App.Net;
using App.UI;
using TBL.Data;


public class PvPInfoPanel : TSBasePanel {

	/// <summary>
	/// Tabs of the panel. ClickTapManu maps each tab button's GameObject name to one of these
	/// values, and SetPanel maps each value back to its button.
	/// </summary>
	public enum TYPE {
		DECK, 
		RANK, 
		REWARD_INFO,
		DESC
	}

	#region public
	public Transform BtnGrp;
	public Transform contentTitleGrp;
	public Transform contentDescGrp;
	public Transform contentDeckGrp;
	public Transform contentRankGrp;
	public Transform contentRewardInfoGrp;
	public Transform leagueGrp;
	#endregion //public

	#region private
	/// <summary>
	/// Also serves as the first-run flag in Init: while it is null, the node lookups, event hookup
	/// and default tab have not been set up yet.
	/// </summary>
	Dictionary<string, UnityNode> nodesBtnGrp;
	Dictionary<string, UnityNode> nodesLeagueGrp;
	Dictionary<string, UnityNode> nodesContentTitleGrp;
	/// <summary>
	/// UI text keys shown one at a time by SetMimicDesc. NextDesc steps through them with
	/// pvpInfoDesc and wraps back to the first.
	/// </summary>
	List<string> pvpDesc = new List<string>() { 
		"UI_PVP_005",
		"UI_PVP_006",
		"UI_PVP_007",
		"UI_PVP_008",
	};
	/// <summary>
	/// Kept across Init calls, so reopening the panel shows the tab that was last selected rather
	/// than the rules tab.
	/// </summary>
	TYPE nowType;

	Dictionary<string, UnityNode> deckSettingNode;
	/// <summary>
	/// Pool of nine item objects, built once. It stays null until the deck tab is first shown, and
	/// SetDeckInfoList uses that null as its build-once check.
	/// </summary>
	List<GameObject> deckListPrefab;
	EFUIWrapContent deckWrap;
	List<int> nowDeckItem;

	Dictionary<string, UnityNode> rankListNodes;
	List<GameObject> rankPrefab;
	EFUIWrapContent rankWrap;
	List<RankTopList.PvPAck.Summary> nowRankList;
	DateTime genPvPStartTime;
	DateTime genPvPEndTime;
	/// <summary>
	/// Hour at which the PvP window was last computed. It starts at 99, which no clock hour can
	/// equal, so the first SetPvPEndTimer call always computes the window.
	/// </summary>
	int genPvPEndHour = 99;

	Dictionary<string, UnityNode> rwInfoNode;
	List<GameObject> rewardInfoPrefab;
	List<CPvPReward> nowRwInfoItem;
	EFUIWrapContent rwInfoWrap;

	Dictionary<string, UnityNode> descNodes;
	/// <summary>
	/// Index into pvpDesc. It starts at 0 and keeps its value across tab switches.
	/// </summary>
	int pvpInfoDesc;
	#endregion //private

	#region SubBasePanel
	override public void Init(App.Enum.UI_PANEL panel, params object[] data) {
		base.Init(panel, data);

		// The lookups and event hookup run only on the first Init. Later Inits skip them and keep
		// the existing handlers and the current tab.
		if(nodesBtnGrp == null) {
			nodesBtnGrp = Global.Manager.UI.Util.GetAllChild(BtnGrp);
			nodesContentTitleGrp 	= Global.Manager.UI.Util.GetAllChild(contentTitleGrp);
			nodesLeagueGrp 	= Global.Manager.UI.Util.GetAllChild(leagueGrp);
			SetEvent();

			nowType = TYPE.DESC;
		}

		// The pending team is cleared on every open, so team edits left over from an earlier visit
		// are dropped.
		Global.Manager.UI.Data.PvP.ClearTeam();;

		SetData();
	}
	#endregion

	#region local_methods
	void SetData() {
		SetPvPLeageInfo();

		SetPanel();
	}

	/// <summary>
	/// 컨텐츠 지정
	/// </summary>
	void SetPanel() {
		// All content groups and buttons are reset first, so only the selected tab's group and
		// button end up active.
		DisActiveContent();
		DisActiveBtn();

		// Both timers are removed before the selected tab adds its own. This keeps at most one of
		// them running, and it keeps a timer from writing to a hidden tab's labels.
		Global.Manager.UI.Panel.CoroutineManager.Del("PvPInfoPanel_PvPTicket");
		Global.Manager.UI.Panel.CoroutineManager.Del("PvPInfoPanel_PvPRankTimer");

		switch(nowType) {
		case TYPE.DECK:
			ActiveBtn("GODeckBtn");
			SetDeckSettingContent();
			break;
		case TYPE.RANK:
			ActiveBtn("GORankBtn");
			SetRankListContent();
			Global.Manager.UI.Panel.CoroutineManager.Add("PvPInfoPanel_PvPRankTimer", CRPvPEndTimer());
			break;
		case TYPE.REWARD_INFO:
			ActiveBtn("GORewardBtn");
			SetRewardInfoContent();
			break;
		case TYPE.DESC:
			ActiveBtn("GOInfoBtn");
			SetInfoContent();
			Global.Manager.UI.Panel.CoroutineManager.Add("PvPInfoPanel_PvPTicket", CRPvPTicketTimer());
			break;
		}
	}

	/// <summary>
	/// 리그 정보
	/// </summary>
	void SetPvPLeageInfo() {
		// Scans every AccountLv row for the user's league, and the last matching row wins. If no
		// row matches, the labels take the values of a newly constructed CAccountLv.
		int plvLeague = Global.Data.User.PvP.league;
		CAccountLv nowInfo = new CAccountLv();
		foreach(var iter in Core.Utils.Singleton<Table.Manager>.Inst.Reader.AccountLv) {
			var iterInfo = iter.Value;
			if(plvLeague == iterInfo.PvPLeague) {
				nowInfo = iterInfo;
			}
		}

		nodesLeagueGrp["LBLeagueName"].Label.text = nowInfo.PvPLeagueName;
		nodesLeagueGrp["SPLeagueIcon"].Sprite.spriteName = nowInfo.PvPIconName;
	}
	#endregion //local_methods

	/// <summary>
	/// 모든 컨텐츠 삭제
	/// </summary>
	void DisActiveContent() {
		contentDescGrp.gameObject.SetActive(false);
		contentDeckGrp.gameObject.SetActive(false);
		contentRankGrp.gameObject.SetActive(false);
		contentRewardInfoGrp.gameObject.SetActive(false);
	}

	/// <summary>
	/// 모든 버튼 Off
	/// </summary>
	void DisActiveBtn() {
		// Sets every tab under GOSwapGrp to its deselected look. SetPanel then calls ActiveBtn on
		// the selected tab, so the two calls must run in that order.
		for(int i = 0, cnt = nodesBtnGrp["GOSwapGrp"].transform.childCount; i < cnt; i++) {
			Transform nowTransform = nodesBtnGrp["GOSwapGrp"].transform.GetChild(i);
			nowTransform.Find("DeselectedBg").gameObject.SetActive(true);
			nowTransform.Find("SelectedBg").gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// 해당 버튼만 On
	/// </summary>
	/// <param name="name"> 버튼 이름 </param>
	void ActiveBtn(string name) {
		nodesBtnGrp[name].transform.Find("DeselectedBg").gameObject.SetActive(false);
		nodesBtnGrp[name].transform.Find("SelectedBg").gameObject.SetActive(true);
	}

	/// <summary>
	/// 마스터 이벤트 셋팅
	/// </summary>
	void SetEvent() {
		UIEventListener.Get(nodesBtnGrp["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
		// Every child of GOSwapGrp gets the same handler, and ClickTapManu tells the tabs apart by
		// their GameObject name.
		for(int i = 0, cnt = nodesBtnGrp["GOSwapGrp"].transform.childCount; i < cnt; i++) {
			Transform nowTransform = nodesBtnGrp["GOSwapGrp"].transform.GetChild(i);

			UIEventListener.Get(nowTransform.gameObject).onClick = ClickTapManu;
		}

	}

	override public void ClickCloseBtn(GameObject go) {
		// The timers are owned by the shared CoroutineManager rather than by this panel, so they
		// are stopped here before the panel closes; otherwise they would keep updating its labels.
		Global.Manager.UI.Panel.CoroutineManager.Del("PvPInfoPanel_PvPTicket");
		Global.Manager.UI.Panel.CoroutineManager.Del("PvPInfoPanel_PvPRankTimer");
		base.ClickCloseBtn(go);
	}

	/// <summary>
	/// 탭 변경
	/// </summary>
	/// <param name="go"> 클릭한 GameObject </param>
	void ClickTapManu(GameObject go) {
		// A clicked name that matches no case falls back to the deck tab.
		TYPE sendType = TYPE.DECK;
		switch(go.name) {
		case "GODeckBtn":
			sendType = TYPE.DECK;
			break;
		case "GORankBtn":
			sendType = TYPE.RANK;
			break;
		case "GORewardBtn":
			sendType = TYPE.REWARD_INFO;
			break;
		case "GOInfoBtn":
			sendType = TYPE.DESC;
			break;
		}

		// Clicking the tab that is already shown does nothing, so its content is not rebuilt and
		// its server request is not sent again.
		if(sendType == nowType) { return; }

		nowType = sendType;
		// SetData, not only SetPanel, so the league name and icon are refreshed on every tab
		// switch.
		SetData();
	}

	#region Deck Setting
	/// <summary>
	/// 덱 셋팅 셋팅
	/// </summary>
	void SetDeckSettingContent() {
		contentDeckGrp.gameObject.SetActive(true);

		// The node lookup, wrap callback and save button event are set up only the first time the
		// deck tab is shown.
		if(deckSettingNode == null) {
			deckSettingNode = Global.Manager.UI.Util.GetAllChild(contentDeckGrp);
		
			deckWrap = deckSettingNode["GOItemGrid"].transform.GetComponent<EFUIWrapContent>();
			nowDeckItem = new List<int>();
			deckWrap.onInitializeItem = DeckOnInitializeItem;

			SetDeckContentEvent();
		}

		nodesContentTitleGrp["LBContentTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_PVP_019");
		nodesContentTitleGrp["LBTitleDesc"].Label.text = string.Empty;

		// The list must be filled before DeckSortList runs, because that call bounds the wrap by
		// nowDeckItem.Count.
		SetDeckSettingList();
		Global.Manager.UI.Data.PvP.ClearTeam();
		DeckSortList();
	}

	/// <summary>
	/// 덱 컨텐츠 이벤트 셋팅
	/// </summary>
	void SetDeckContentEvent() {
		UIEventListener.Get(deckSettingNode["GOSaveBtn"].GameObject).onClick = ClickDeckSaveBtn;
	}

	/// <summary>
	/// 덱 리스트 셋팅
	/// </summary>
	void SetDeckSettingList() {
		SetDeckItem();
		SetDeckInfoList();
	}

	/// <summary>
	/// 덱 정보 셋팅
	/// </summary>
	void SetDeckItem() {
		// Collects the idx of each character in the inventory, in the order the inventory
		// enumerates them, replacing the previous contents of the list.
		var charIter = Global.Data.User.CharacterInven.GetEnumerator();

		nowDeckItem.Clear();
		while(charIter.MoveNext()) {
			var iter = charIter.Current.Value;
			nowDeckItem.Add(iter.idx);
		}
		
		charIter.Dispose();
	}

	/// <summary>
	/// 덱 내용 - 빈 9칸 셋팅
	/// </summary>
	void SetDeckInfoList() {
		// Builds the nine pooled objects only once. On later visits the existing objects are
		// rebound through DeckOnInitializeItem instead. For example, with 4 characters, slots 0 to
		// 3 show characters and slots 4 to 8 are created hidden.
		if(deckListPrefab == null) {
			deckListPrefab = new List<GameObject>();
			for(int i = 0; i < 9; i++) {
				if(nowDeckItem.Count > i) {
					DeckAllcateIcon(nowDeckItem[i]);
				}else {
					DeckAllcateIcon(0);
				}
			}
		}
	}

	/// <summary>
	/// 실제 셋팅
	/// </summary>
	/// <param name="charIdx"> 등록할 캐릭터 idx </param>
	void DeckAllcateIcon(int charIdx) {
		GameObject prefab = Global.Manager.Resource.LoadUiResource("UI/PvP/PvPDeckCharItem");
		Global.Manager.UI.Util.SetChild(deckSettingNode["GOItemGrid"].GameObject, prefab);
		// An idx of 0 marks an empty slot, which is parented under the grid like the others but
		// left inactive.
		if(charIdx > 0) {
			PvPDeckCharItem addItemInfo = prefab.GetComponent<PvPDeckCharItem>();
			addItemInfo.Init(charIdx);

			prefab.SetActive(true);
		}else {
			prefab.SetActive(false);
		}

		deckListPrefab.Add(prefab);
	}

	/// <summary>
	/// 스크롤 덱 초기화
	/// </summary>
	/// <param name="go"> GameObject </param>
	/// <param name="wrapIndex"> go의 index </param>
	/// <param name="realIndex"> 실제 index </param>
	public void DeckOnInitializeItem(GameObject go, int wrapIndex, int realIndex) {
		// realIndex is taken as its absolute value, so an index of -3 reads entry 3. Any index at
		// or beyond the list count hides the pooled object.
		if(nowDeckItem.Count > Mathf.Abs(realIndex)) {
			int wrapIdx = nowDeckItem[Mathf.Abs(realIndex)];

			PvPDeckCharItem script = go.GetComponent<PvPDeckCharItem>();
			script.Init(wrapIdx);

			// The object is renamed to the character idx it now shows.
			go.name = wrapIdx.ToString();
			go.SetActive(true);
		}else {
			go.SetActive(false);
		}
	}

	/// <summary>
	/// 스크롤 정렬
	/// </summary>
	void DeckSortList() {
		// Limits the wrap to nowDeckItem.Count entries, then resets clipping and re-sorts the
		// pooled items for the current scroll position.
		deckWrap.SetMinMaxIndex(nowDeckItem.Count);
		deckWrap.ResetClipping();
		deckWrap.SortBasedOnScrollMovement();
	}
	#endregion //Deck Setting

	/// <summary>
	/// 팀 저장
	/// </summary>
	/// <param name="go"> 저장 버튼 게임오브젝트 </param>
	void ClickDeckSaveBtn(GameObject go) {
		PvPTeamSet.Req reqPacket = new PvPTeamSet.Req();
		// Sends the team built up in the shared PvP UI data. The connecting panel stays open until
		// OnRevkDeck closes it.
		reqPacket.team = Global.Manager.UI.Data.PvP.SaveTeam;	

		Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);

		Core.Utils.Singleton<ApiTrans>.Inst.PushSync(reqPacket, OnRevkDeck);
	}

	/// <summary>
	/// 팀 셋팅 후 데이터 체크
	/// </summary>
	/// <param name="result"> 결과값 </param>
	/// <param name="reply"> 리턴 데이터 </param>
	/// <param name="reqBase"> 클라 패킷 데이터 </param>
	void OnRevkDeck(string result, string reply, ReqBase reqBase) {
		// The connecting panel is closed first, so it is closed on both the failure path and the
		// success path.
		GameObject conPopup = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
		conPopup.GetComponent<SubBasePanel>().EndPanel();

		if(result != "success") {
			// The result string is used as a UI text key for the error body.
			Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, new object[]{ Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result) });
			return;
		}

		// The confirmation text is formatted with this panel's own GameObject name.
		Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SHORT_TIME_PANEL, new object[]{string.Format(Global.Manager.UI.Util.UIText("UI_PVP_029"), name)});

		deckSettingNode["GOSaveCover"].GameObject.SetActive(true);
		TweenAlpha ta = deckSettingNode["GOSaveCover"].transform.GetComponent<TweenAlpha>();
		ta.ResetToBeginning();
		ta.PlayForward();

		// The saved team is taken from the sent request, not from the reply, which is never
		// parsed. The pending team is cleared only after the save succeeds.
		var req = (PvPTeamSet.Req)reqBase;
		Global.Data.User.SetPvPTeam(req.team);
		Global.Manager.UI.Data.PvP.ClearTeam();
	}

	#region Rank info
	/// <summary>
	/// 랭킹 컨텐츠 셋팅
	/// </summary>
	void SetRankListContent() {
		contentRankGrp.gameObject.SetActive(true);

		if(rankListNodes == null) {
			rankListNodes = Global.Manager.UI.Util.GetAllChild(contentRankGrp);

			rankWrap = rankListNodes["GOItemGrid"].transform.GetComponent<EFUIWrapContent>();
			rankWrap.onInitializeItem = RankOnInitializeItem;
		}

		nodesContentTitleGrp["LBContentTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_PVP_009");
		// Called once right away so the title description is filled in before the timer
		// coroutine's first tick.
		SetPvPEndTimer();

		// The list and the personal row stay hidden until OnRecvRankList has data for them.
		rankListNodes["GOItemGrid"].GameObject.SetActive(false);
		rankListNodes["GOMyRank"].GameObject.SetActive(false);

		RankDataGet.Req reqPakcet = new RankDataGet.Req((int)RankDataGet.Req.RankType.PvP);
		Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);

		// First of two chained requests. This one returns the user's own ranking, league and
		// group, and OnRecvRankListInfo then asks for that league's top list.
		Core.Utils.Singleton<ApiTrans>.Inst.Push(reqPakcet, OnRecvRankListInfo);
	}

	/// <summary>
	/// 유저 정보, 리그 정보 요청 메소드
	/// </summary>
	/// <param name="result"> 리턴 결과 </param>
	/// <param name="reply"> 리턴 데이터 </param>
	/// <param name="reqBase"> 쏜 패킷 데이터 </param>
	void OnRecvRankListInfo(string result, string reply, ReqBase reqBase) {
		// On failure this returns before OnRecvRankList runs, so the connecting panel opened
		// above is closed here.
		if(result != "success") {
			GameObject conPopup = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
			conPopup.GetComponent<SubBasePanel>().EndPanel();
			Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, new object[]{ Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result) });
			return;
		}

		// On success the connecting panel stays open. OnRecvRankList closes it after the second
		// request returns.
		var ack = Core.Utils.NJson.Decode<RankDataGet.PvPAck>(reply);
		SetMyRankData(ack.ranking);
		Global.Data.Ranking.GetPvPTop(ack.league, ack.group, OnRecvRankList);
	}

	/// <summary>
	/// 해당 리그 리스트 데이터 요청 메소드
	/// </summary>
	/// <param name="ex"> 익센션 </param>
	/// <param name="ack"> 패킷 </param>
	void OnRecvRankList(Exception ex, object ack) {
		GameObject conPopup = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
		conPopup.GetComponent<SubBasePanel>().EndPanel();

		if(ex != null) {
			// The exception message is used as a UI text key.
			Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, new object[]{ Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(ex.Message) });
			return;
		}

		rankListNodes["GOItemGrid"].GameObject.SetActive(true);
		rankListNodes["GOMyRank"].GameObject.SetActive(true);
		var rankAck = (RankTopList.PvPAck)ack;
		nowRankList = rankAck.ranker;

		SetRankInfoList();
		RankSortList();
	}

	/// <summary>
	/// 리스트 셋팅
	/// </summary>
	void SetRankInfoList() {
		// Same build-once pool of nine objects as the deck tab, with null marking an empty slot.
		// For example, 12 rankers fill all nine slots, and later entries are shown as the wrap
		// rebinds objects while scrolling.
		if(rankPrefab == null) {
			rankPrefab = new List<GameObject>();
			for(int i = 0; i < 9; i++) {
				if(nowRankList.Count > i) {
					RankAllcateIcon(nowRankList[i]);
				}else {
					RankAllcateIcon(null);
				}
			}
		}
	}

	/// <summary>
	/// 실제 아이템 셋팅
	/// </summary>
	void RankAllcateIcon(RankTopList.PvPAck.Summary item) {
		GameObject prefab = Global.Manager.Resource.LoadUiResource("UI/PvP/PvPRankItem");
		Global.Manager.UI.Util.SetChild(rankListNodes["GOItemGrid"].GameObject, prefab);
		if(item != null) {
			PvPRankItem script = prefab.GetComponent<PvPRankItem>();
			script.Init(item);

			prefab.SetActive(true);
		}else {
			prefab.SetActive(false);
		}

		rankPrefab.Add(prefab);
	}

	/// <summary>
	/// 스크롤 초기화
	/// </summary>
	/// <param name="go"> GameObject </param>
	/// <param name="wrapIndex"> go의 index </param>
	/// <param name="realIndex"> 실제 index </param>
	public void RankOnInitializeItem(GameObject go, int wrapIndex, int realIndex) {
		// The absolute value of realIndex picks the ranker. Objects past the list end are hidden,
		// and shown objects are renamed to the ranker's nick.
		if(nowRankList.Count > Mathf.Abs(realIndex)) {
			var item = nowRankList[Mathf.Abs(realIndex)];

			PvPRankItem script = go.GetComponent<PvPRankItem>();
			script.Init(item);

			go.name = item.nick.ToString();
			go.SetActive(true);
		}else {
			go.SetActive(false);
		}
	}

	/// <summary>
	/// 스크롤 정렬
	/// </summary>
	void RankSortList() {
		rankWrap.SetMinMaxIndex(nowRankList.Count);
		rankWrap.ResetClipping();
		rankWrap.SortBasedOnScrollMovement();
	}

	/// <summary>
	/// 개인의 랭킹 정보
	/// </summary>
	/// <param name="rank"> 내 등수 </param>
	void SetMyRankData(int rank) {
		// A rank of 0 is shown as "-", while any other rank is shown as its number.
		rankListNodes["LBRanking"].Label.text = rank == 0? "-" : rank.ToString();
		rankListNodes["LBLevel"].Label.text = Global.Data.User.PartyLv.ToString();
		rankListNodes["LBName"].Label.text = Global.Data.User.Nick;

		// The three emblem fields index the GuildIcon table separately: bg supplies the flag's
		// BGColor, color supplies the mark's IconColor, and mark supplies the mark's sprite.
		if(Global.Data.Guild.Data != null) {
			Guild myGuild = Global.Data.Guild.Data;
			var emblemInfo = Core.Utils.Singleton<Table.Manager>.Inst.Reader.GuildIcon;
			rankListNodes["GOFlagGrp"].GameObject.SetActive(true);
			rankListNodes["LBGuildName"].Label.text = Global.Data.Guild.Data.name;

			rankListNodes["GOFlagBg"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(emblemInfo[myGuild.emblem.bg].BGColor);
			rankListNodes["GOMark"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(emblemInfo[myGuild.emblem.color].IconColor);
			rankListNodes["GOMark"].Sprite.spriteName = emblemInfo[myGuild.emblem.mark].Icon;
		}else {
			rankListNodes["LBGuildName"].Label.text = "-";
			rankListNodes["GOFlagGrp"].GameObject.SetActive(false);
		}

		App.Net.PvP pvp = Global.Data.User.PvP;
		rankListNodes["LBPoint"].Label.text = pvp.points.ToString();
		// Shows wins, ties and losses, for example "10/2/3".
		rankListNodes["LBRecord"].Label.text = pvp.win + "/" + pvp.tie + "/" + pvp.lose;

		// The medal is hidden first and shown again only when the stage rank yields a non-empty
		// icon name.
		rankListNodes["SPMedal"].Sprite.gameObject.SetActive(false);
		string iconName = Global.Manager.UI.Util.GetStageRankMedalIconName(Global.Data.Ranking.GetMyStageRank());
		if(!string.IsNullOrEmpty(iconName)) {
			rankListNodes["SPMedal"].Sprite.gameObject.SetActive(true);
			rankListNodes["SPMedal"].Sprite.spriteName = iconName;
		}
	}

	/// <summary>
	/// pvp 종료까지 남은 시간 계산하는 메소드
	/// </summary>
	void SetPvPEndTimer() {
		DateTime cTime = Global.Utils.ToLocalTime();
		// The window is recomputed only when the clock hour differs from the cached genPvPEndHour,
		// which means once per hour while the timer runs.
		if(cTime.Hour != genPvPEndHour) {
			// The CONST value PvP_StartTime is used as the end hour, and a value of 0 is treated
			// as 24. For example, with 0 the start hour becomes 23.
			int endTime = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["PvP_StartTime"].Value;
			// The cast binds to Value before the multiplication and the integer division. For
			// example, a delay of 300 gives 600 / 60 = 10, so min = 50 and the window runs from
			// 23:50 to 00:00 of the next day.
			int min = 60 - (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["PvP_Time_Delay"].Value*2 / 60;
			if(endTime == 0) {	
				endTime = 24;
			}
			// If the current hour is at or before the start hour, the window falls on today;
			// otherwise it is built on the next day.
			if(cTime.Hour <= endTime - 1) {
				genPvPStartTime = new DateTime(cTime.Year, cTime.Month, cTime.Day, endTime - 1, min, 0);
				// The end time is on the hour after the start hour, so the start, min past that
				// hour, comes before the end.
				genPvPEndTime = new DateTime(cTime.Year, cTime.Month, cTime.Day, endTime - 1, 0, 0).AddHours(1);
			}else {
				DateTime nextDay = cTime.AddDays(1);
				genPvPStartTime = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, endTime - 1, min, 0);
				genPvPEndTime = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, endTime - 1, 0, 0).AddHours(1);
			}
			genPvPEndHour = cTime.Hour;
		}

		// Inside the half-open window the title shows UI_PVP_011. Outside it, the title shows
		// UI_PVP_010 followed by the time left until genPvPStartTime.
		if(cTime >= genPvPStartTime && cTime < genPvPEndTime) {
			nodesContentTitleGrp["LBTitleDesc"].Label.text = Global.Manager.UI.Util.UIText("UI_PVP_011");
		}else {
			string str = Global.Manager.UI.Util.UIText("UI_PVP_010");
			nodesContentTitleGrp["LBTitleDesc"].Label.text = str + " : " + Global.Manager.UI.Util.ConvertTimeToLang(genPvPStartTime, cTime, false);
		}
	}

	/// <summary>
	/// pvp 종료 타이머
	/// </summary>
	IEnumerator CRPvPEndTimer() {
		// Refreshes the title every 0.9 seconds until SetPanel or ClickCloseBtn removes it by its
		// key.
		while(true) {
			SetPvPEndTimer();

			yield return new WaitForSeconds(0.9f);
		}
	}
	#endregion //Rank info

	#region Reward Info
	/// <summary>
	/// 보상 정보 컨텐츠 셋팅
	/// </summary>
	void SetRewardInfoContent() {
		contentRewardInfoGrp.gameObject.SetActive(true);

		if(rwInfoNode == null) {
			rwInfoNode = Global.Manager.UI.Util.GetAllChild(contentRewardInfoGrp);
			rwInfoWrap = rwInfoNode["GOItemGrid"].transform.GetComponent<EFUIWrapContent>();
			nowRwInfoItem = new List<CPvPReward>();
			rwInfoWrap.onInitializeItem = RwInfoOnInitializeItem;
		}

		nodesContentTitleGrp["LBContentTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_PVP_017");
		nodesContentTitleGrp["LBTitleDesc"].Label.text = Global.Manager.UI.Util.UIText("UI_PVP_018");

		// The tier list is filled and sorted before the request below, so the tiers appear without
		// waiting for the reply.
		SetRewardItem();
		SetRewardInfoList();
		RwInfoSortList();

		// Sends the same PvP rank request as the rank tab, but only to read the user's own
		// ranking. No connecting panel is opened for it.
		RankDataGet.Req reqPacket = new RankDataGet.Req(0);
		reqPacket.rankType = (int)RankDataGet.Req.RankType.PvP;
		Core.Utils.Singleton<ApiTrans>.Inst.PushSync(reqPacket, OnRecvRankData);
	}

	/// <summary>
	/// 내 랭킹 정보 수신
	/// </summary>
	/// <param name="result"> 결과값 </param>
	/// <param name="reply"> 리턴 데이터 </param>
	/// <param name="reqBase"> 클라 패킷 데이터 </param>
	void OnRecvRankData(string result, string reply, ReqBase reqBase) {
		// There is no connecting panel to close here, so a failure only shows the error popup,
		// with the result used as the text key.
		if(result != "success") {
			Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, new object[]{ Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result) });
			return;
		}

		var ack = Core.Utils.NJson.Decode<RankDataGet.PvPAck>(reply);
		SetMyRewardInfo(ack.ranking);
	}

	/// <summary>
	/// 보상 리스트 셋팅
	/// </summary>
	void SetRewardItem() {
		// Keeps only the reward rows for the user's current league, in the table's enumeration
		// order.
		var iter = Core.Utils.Singleton<Table.Manager>.Inst.Reader.PvPReward.GetEnumerator();

		nowRwInfoItem.Clear();
		while(iter.MoveNext()) {
			var info = iter.Current.Value;
			if(info.League == Global.Data.User.PvP.league) {
				nowRwInfoItem.Add(info);
			}
		}
		
		iter.Dispose();
	}

	/// <summary>
	/// 보상 내용 - 빈 9칸 셋팅
	/// </summary>
	void SetRewardInfoList() {
		// Built only once. Unused slots get a new CPvPReward, which RwInfoAllcateIcon hides when
		// its ByteBuffer is null.
		if(rewardInfoPrefab == null) {
			rewardInfoPrefab = new List<GameObject>();
			for(int i = 0; i < 9; i++) {
				if(nowRwInfoItem.Count > i) {
					RwInfoAllcateIcon(nowRwInfoItem[i]);
				}else {
					RwInfoAllcateIcon(new CPvPReward());
				}
			}
		}
	}

	/// <summary>
	/// 실제 셋팅
	/// </summary>
	/// <param name="item"> 등록할 보상 정보 </param>
	void RwInfoAllcateIcon(CPvPReward item) {
		GameObject prefab = Global.Manager.Resource.LoadUiResource("UI/PvP/PvPRewardInfoItem");
		Global.Manager.UI.Util.SetChild(rwInfoNode["GOItemGrid"].GameObject, prefab);

		// A null ByteBuffer marks an empty entry, which is created inactive.
		if(item.ByteBuffer != null) {
			PvPRewardInfoItem script = prefab.GetComponent<PvPRewardInfoItem>();
			script.Init(item);

			prefab.SetActive(true);
		}else {
			prefab.SetActive(false);
		}

		rewardInfoPrefab.Add(prefab);
	}

	/// <summary>
	/// 스크롤 보상 정보 초기화
	/// </summary>
	/// <param name="go"> GameObject </param>
	/// <param name="wrapIndex"> go의 index </param>
	/// <param name="realIndex"> 실제 index </param>
	public void RwInfoOnInitializeItem(GameObject go, int wrapIndex, int realIndex) {
		// The absolute value of realIndex picks the tier. Objects past the end are hidden, and
		// shown objects are renamed to the tier's Index.
		if(nowRwInfoItem.Count > Mathf.Abs(realIndex)) {
			CPvPReward item = nowRwInfoItem[Mathf.Abs(realIndex)];

			PvPRewardInfoItem script = go.GetComponent<PvPRewardInfoItem>();
			script.Init(item);

			go.name = item.Index.ToString();
			go.SetActive(true);
		}else {
			go.SetActive(false);
		}
	}

	/// <summary>
	/// 스크롤 정렬
	/// </summary>
	void RwInfoSortList() {
		rwInfoWrap.SetMinMaxIndex(nowRwInfoItem.Count);
		rwInfoWrap.ResetClipping();
		rwInfoWrap.SortBasedOnScrollMovement();
	}

	/// <summary>
	/// 나의 보상 정보
	/// </summary>
	/// <param name="rank"> 내 등수 </param>
	void SetMyRewardInfo(int rank) {
		// Rank 0 hides the personal reward row.
		if(rank == 0) {
			rwInfoNode["GOMyReward"].GameObject.SetActive(false);
			return;
		}

		rwInfoNode["GOMyReward"].GameObject.SetActive(true);
		rwInfoNode["LBRanking"].Label.text = rank.ToString();

		// Find returns an empty entry when no tier in this league covers the rank, and then the
		// personal reward row is hidden.
		CPvPReward info = nowRwInfoItem.Find(x => {
			// For example, rank 15 matches a tier with RankMin 11 and RankMax 20, since both
			// bounds are inclusive.
			return rank >= x.RankMin && rank <= x.RankMax;
		});
		if(info.ByteBuffer == null) {
			rwInfoNode["GOMyReward"].GameObject.SetActive(false);
			return;
		}

		// Four slots are filled: slot 1 is PvP coin, slot 2 is gem, and slots 3 and 4 are box
		// entries 0 and 1. Each slot is switched back on first, because an earlier call may have
		// hidden it.
		for(int i = 1; i < 5; i++) {
			rwInfoNode["GOReward_" + i].GameObject.SetActive(true);
			switch(i) {
			case 1:
				// Format "n0" adds group separators without decimals, so 1500 becomes "X 1,500"
				// under a culture that uses commas.
				rwInfoNode["LBCost_" + i].Label.text = "X " + info.RewardPvPCoin.ToString("n0");
				break;
			case 2:
				rwInfoNode["LBCost_" + i].Label.text = "X " + info.RewardGem.ToString("n0");
				break;
			case 3:
			case 4:
				int boxIdx = info.RewardBox(i - 3);
				// A box index of 0 means the tier has no box in that slot, so the slot is hidden.
				if(boxIdx == 0) {
					rwInfoNode["GOReward_" + i].GameObject.SetActive(false);
				}else {
					rwInfoNode["SPIcon_" + i].Sprite.spriteName = Core.Utils.Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[boxIdx].SmallIconSprite;
					rwInfoNode["LBCost_" + i].Label.text = "X " + info.RewardBoxCount(i - 3).ToString();
				}
				break;
			}
		}
	}
	#endregion //Reward Info

	#region Desc
	/// <summary>
	/// 설명 컨텐츠
	/// </summary>
	void SetInfoContent() {
		contentDescGrp.gameObject.SetActive(true);

		// The node lookup, button events and first rules text are set up only on the first visit.
		if(descNodes == null) {
			descNodes = Global.Manager.UI.Util.GetAllChild(contentDescGrp);
			SetDescEvent();
			SetMimicDesc();
		}

		nodesContentTitleGrp["LBContentTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_PVP_002");
		nodesContentTitleGrp["LBTitleDesc"].Label.text = Global.Manager.UI.Util.UIText("UI_PVP_003");
	}

	/// <summary>
	/// 이벤트 셋팅
	/// </summary>
	void SetDescEvent() {
		UIEventListener.Get(descNodes["GOInfoContentNextBtnGrp"].GameObject).onClick = NextDesc;
		UIEventListener.Get(descNodes["GOAddTicketBtnGrp"].GameObject).onClick = ClickBuyTicket;
	}

	/// <summary>
	/// 다음 설명으로 넘어가는 이벤트
	/// </summary>
	/// <param name="go"> 설명 넘어가기 버튼 </param>
	void NextDesc(GameObject go) {
		// Advances to the next key and wraps past the end. For example, from index 3 it goes to 4,
		// which is at least the four-entry count, so it becomes 0.
		if(++pvpInfoDesc >= pvpDesc.Count) {
			pvpInfoDesc = 0;
		}
		SetMimicDesc();
	}

	/// <summary>
	/// 설명 텍스트 셋팅
	/// </summary>
	void SetMimicDesc() {
		string nowDescText = pvpDesc[pvpInfoDesc];
		var info = Global.Manager.UI.Util.UIText(nowDescText);
		descNodes["LBInfoContent"].Label.text = info;
	}

	void SetPvPTicket() {
		var pvpTicket = Global.Data.User.PvPTicket;
		// Shows the current ticket count against the Max of ContentPrice row 2, for example "3/5".
		descNodes["LBAddTicket"].Label.text = pvpTicket.Count + "/" + Core.Utils.Singleton<Table.Manager>.Inst.Reader.ContentPrice[2].Max;
	}

	/// <summary>
	/// pvp 입장권 타이머
	/// </summary>
	void SetPvPTicketTimeCounter() {
		// Remain is truncated to an int and passed to ConvertSecToTimeString along with 1.
		int min = (int)Global.Data.User.PvPTicket.Remain;

		if(min > 0) {
			var hour = Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_Dungeon_002"].Text;
			descNodes["LBPvPTicketTimer"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeString(min, 1) + " " + hour;
		}else {
			// Without time left, the UI_ETC_067 text is wrapped in NGUI color markup instead of
			// showing a countdown.
			descNodes["LBPvPTicketTimer"].Label.text = "[FFC300FF]" + "  " + Core.Utils.Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_067"].Text + "[-]";
		}

		// The ticket count is refreshed on every tick as well, so a purchase made in the ticket
		// buy panel appears within one interval.
		SetPvPTicket();
	}

	/// <summary>
	/// 티켓 구매
	/// </summary>
	/// <param name="go"> 클릭한 게임오브젝트 </param>
	void ClickBuyTicket(GameObject go) {
		Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.PVP_TICKET_BUY_PANEL);
	}

	/// <summary>
	/// 입장권 타이머
	/// </summary>
	IEnumerator CRPvPTicketTimer() {
		
		// Runs every 0.9 seconds until SetPanel or ClickCloseBtn removes it by its key.
		while(true) {
			SetPvPTicketTimeCounter();

			yield return new WaitForSeconds(0.9f);
		}
	}
	#endregion //Desc
}
