/*
 * Shows defense battle rankings and reward info in two tabs. Init hides the content and starts a
 * chain of requests: the player's own rankings, then a top list requested with false, then one
 * requested with true. A failure at any step shows a popup and closes the connecting indicator,
 * leaving the content hidden. Only after the last reply does the content appear with the Ranks
 * tab. Switching tabs re-runs SetData, which shows one group and inits it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;

using TBL;
using TBL.Data;
using App.Enum;
using App.Net;
using Debug = UnityEngine.Debug;

public class DefenseBattleRankInfoPanel : TSBasePanel {
	[SerializeField] GameObject container = null;
	[SerializeField] UIButton buttonClose = null;
	
	[SerializeField] UIButton btnTabRank = null;
	[SerializeField] UIButton btnTabRewards = null;
	
	[SerializeField] GameObject tabRankSelectedObj = null;
	[SerializeField] GameObject tabRewardsSeletedObj = null;
	
	[SerializeField] DefenseBattleRankInfoRankGroup rankSet = null;
	[SerializeField] DefenseBattleRankInfoRewardGroup rewardSet = null;
	
	private int isInit = 0;
	
	private List<MineRanking> prevRankingList = new List<MineRanking>();
	private List<MineRanking> currRankingList = new List<MineRanking>();
	
	private MineRanking prevMyRanking;
	private MineRanking currMyRanking;
	
	private PanelType curPanelType;
	
	public override void Init(UI_PANEL panel, params object[] data) {
		base.Init(panel, data);
		if(0 == isInit) {
			isInit = 1;
			SetEvents();
		}
		
		// Reset so the check in DisplayPanelType does not skip the first display when the panel
		// reopens.
		curPanelType = PanelType.Invalid;
		
		container.SetActive(false);
		
		ReqMineRankingGet();
	}
	
	/// <summary>
	/// Requests the player's own previous and current rankings first; its callback then asks for the
	/// previous-season list, and that one's for the current one, so the replies arrive in a fixed order.
	/// </summary>
	private void ReqMineRankingGet () {
		Global.Manager.UI.Panel.ShowSmallConnectingPanel();
		MineRankingGet.Req req = new MineRankingGet.Req();
		Core.Utils.Singleton<ApiTrans>.Inst.Push(req, new OnNetRecv(OnReqMineRankingGet));
	}
	
	private void OnReqMineRankingGet (string result, string reply, ReqBase reqBase) {
		// The result string itself is used as the key of the popup message.
		if(result != "success") { Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result) ); Global.Manager.UI.Panel.EndSmallConnectingPanel();	return;	}
		
		MineRankingGet.Ack mineRank_ack = Core.Utils.NJson.Decode<MineRankingGet.Ack>(reply);
		SetMyMineRanking(mineRank_ack);
		
		// The reply to the false request is stored as the previous list.
		Global.Data.Ranking.GetDefenseBattleTop(false, OnGetPreviousMineRankings);
	}
	
	private void SetMyMineRanking (MineRankingGet.Ack ack) {
		prevMyRanking = ack.previous;
		currMyRanking = ack.current;
	}
	
	private void OnGetPreviousMineRankings(Exception ex, object ack) {
		if(ex != null) { Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(ex.Message) ); Global.Manager.UI.Panel.EndSmallConnectingPanel();	return;	}
		
		MineRankingAck rankAck = (MineRankingAck)ack;
		
		prevRankingList = rankAck.ranker;
		
		Global.Data.Ranking.GetDefenseBattleTop(true, OnGetCurrentMineRankings);
	}
	
	private void OnGetCurrentMineRankings(Exception ex, object ack) {
		if(ex != null) { Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(ex.Message) ); Global.Manager.UI.Panel.EndSmallConnectingPanel();	return;	}
		
		// The connecting indicator is closed only here, after the last reply has arrived.
		Global.Manager.UI.Panel.EndSmallConnectingPanel();
		
		MineRankingAck rankAck = (MineRankingAck)ack;
		
		currRankingList = rankAck.ranker;
		
		container.SetActive(true);
		
		DisplayPanelType(PanelType.Ranks);
	}
	
	private void DisplayPanelType (PanelType p) {
		// Clicking the tab already shown does nothing, so the groups are not re-inited.
		if(curPanelType == p) {	return;	}
		
		curPanelType = p;
		tabRankSelectedObj.SetActive(curPanelType == PanelType.Ranks);
		tabRewardsSeletedObj.SetActive(curPanelType == PanelType.RewardInfo);
		
		SetData();
	}
	
	
	
	void SetData() {
		rankSet.gameObject.SetActive(curPanelType == PanelType.Ranks);
		rewardSet.gameObject.SetActive(curPanelType == PanelType.RewardInfo);
		
		switch(curPanelType) {
			case PanelType.Ranks:
				rankSet.Init(prevRankingList, currRankingList, prevMyRanking, currMyRanking);
				break;
				
			case PanelType.RewardInfo:
				// The reward group takes no data from this panel.
				rewardSet.Init();
				break;
		}
	}
	
	
	#region [UI Action]
	private void SetEvents() {
		EventDelegate.Add(buttonClose.onClick, OnClickButtonClose);
		EventDelegate.Add(btnTabRank.onClick, OnClickBtnTabRank);
		EventDelegate.Add(btnTabRewards.onClick, OnClickBtnTabRewards);
	}
	
	
	void OnClickButtonClose() {
		EndPanel();
	}
	
	
	void OnClickBtnTabRank () {
		DisplayPanelType(PanelType.Ranks);
	}
	
	
	void OnClickBtnTabRewards () {
		DisplayPanelType(PanelType.RewardInfo);
	}
	#endregion
	
	
	/// <summary>
	/// Invalid matches neither tab, so both selection marks stay off until a tab is displayed.
	/// </summary>
	[Serializable] public enum PanelType {
		Invalid = 0,
		Ranks, 
		RewardInfo,
	}
}
