/*
 * Runs the panel between dungeon stages. Init takes the stage either from the user's current
 * dungeon or from data (stage index and clear flag). It then shows either a fork grid, with up to
 * three route reward slots plus a reset item, or a single next-stage item whose countdown loads
 * the Dungeon scene on its own. A named coroutine polls daily-limit resets every second to refresh
 * the reset button, and both leave buttons delete it. Reward resets go through the dungeon data
 * request, either directly or after a successful rewarded ad. OnResetResp writes the reply back to
 * user data and redraws the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using static Global;
using App;
using App.Net;
using App.UI;
using Core;
using Core.Utils;
using App.Enum;
using TBL;
using TBL.Data;

public class DgForkPanel : BasePanel
{
	private Dictionary<string, UnityNode> nodes;
	/// <summary>
	/// The three reward slots, created on the first fork view and reused afterwards. Their count
	/// also tells UpdateForkRewardIcon whether the grid exists.
	/// </summary>
	private List<GameObject> goRewardItems;
	private DgForkResetItem dgForkResetItem;
	private GameObject nextStageBtn;

	/// <summary>
	/// Set from ShowAds until GetAdsReward, so a second ad request while one is pending is ignored.
	/// </summary>
	private bool isReqAds;
	private Action callbackWatchingVideo = null;

	// Function
	//===============================================================================================
	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);

		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(transform);
			// Created together with nodes, so a reused panel keeps its slot list across Init
			// calls.
			goRewardItems = new List<GameObject>();
		}

		if (data == null)
		{
			SetData();
		}
		else
		{
			// data[0] is the stage index and data[1] is the clear flag; the cast throws if data[1]
			// is not a bool.
			SetData(Convert.ToInt32(data[0]), (bool)data[1]);
		}
		
		// The coroutine is registered under a name so ClickForkNextBtn and ClickNextBtn can delete
		// it before leaving.
		Global.Manager.UI.Panel.CoroutineManager.Add("DgForkPanel_DungeonTimer", CRTimer());
		// The timer label is set once here; CRTimer does not update it.
		SetTimer();
		SetEvent();
	}

	private void SetData()
	{
		nodes["GOForkGrid"].GameObject.SetActive(false);
		nodes["GONextGrp"].GameObject.SetActive(false);

		// Hides a next button left from an earlier showing; SetForkNextIcon shows it again when
		// that branch is taken.
		if(null != nextStageBtn)
		{
			nextStageBtn.SetActive(false);
		}

		int dungeon = Global.Data.User.CurrentDungeon;
		App.Net.Dungeon now = Global.Data.User.Dungeons[dungeon];
		int stage = now.LastStage;

		// Fork == 1 in the level table marks a fork stage. This overload shows the fork grid for
		// any fork stage, while the other overload also requires isClear.
		bool isForkStage = Singleton<Table.Manager>.Inst.Reader.DungeonLevelData[stage].Fork == 1;

		// 포크 스테이지이면 보상 다시받기 버튼을 달아준다.
		if (isForkStage)
		{
			SetForkRewardIcon();
			SetResetIcon();
			nodes["GOForkGrid"].GameObject.SetActive(true);
		}
		// 아니면 다음 스테이지 버튼을 달아준다.
		else
		{
			nodes["GONextGrp"].GameObject.SetActive(true);
			SetForkNextIcon();
		}
	}

	private void SetData(int stage, bool isClear)
	{
		nodes["GOForkGrid"].GameObject.SetActive(false);
		nodes["GONextGrp"].GameObject.SetActive(false);

		bool isForkStage = Singleton<Table.Manager>.Inst.Reader.DungeonLevelData[stage].Fork == 1;

		// 포크 스테이지이면 보상 다시받기 버튼을 달아준다.
		if (isForkStage && isClear)
		{
			nodes["GOForkGrid"].GameObject.SetActive(true);
			SetForkRewardIcon();
			SetResetIcon();
		}
		// 아니면 다음 스테이지 버튼을 달아준다.
		else
		{
			nodes["GONextGrp"].GameObject.SetActive(true);
			SetForkNextIcon();
		}
	}

	private void SetTimer()
	{
		nodes["LBTimer"].Label.text = Manager.UI.Util.ConvertSecToTimeString((long)Manager.Battle.Dungeon.RemainTime, 2);
	}

	private void SetForkRewardIcon()
	{
		// 무기 아이템 아이콘
		StringMap<int> weapons = Global.Data.User.Dungeons[Global.Data.User.CurrentDungeon].RouteReward;
				
		// ui 세팅
		if (goRewardItems.Count < 1)
		{
			//@DEPEND 리워드 최대슬롯은 3개로 고정됨
			for (int j = 0; j < 3; ++j)
			{
				GameObject item = Manager.Resource.LoadUiResource("UI/Dungeon/DgForkRewardItem", true);

				Global.Manager.UI.Util.SetChild(nodes["GOForkGrid"].GameObject, item);
				// Each slot's click reads its route key from the GameObject name assigned below.
				UIEventListener.Get(item).onClick = ClickForkNextBtn;
				
				goRewardItems.Add(item);
			}
		}

		// One enumerator is advanced once per filled slot, so slot j holds the j-th entry in
		// enumeration order. For example, two entries fill slots 0 and 1 and hide slot 2.
		Dictionary<string, int>.Enumerator it = weapons.GetEnumerator();
		for (int j = 0; j < 3; ++j)
		{
			// 무기 슬롯이면
			if (weapons.Count > j)
			{
				goRewardItems[j].SetActive(true);

				// 각 무기 세팅
				it.MoveNext();
				int armIdx = it.Current.Value;

				DgForkRewardItem rewardItem = goRewardItems[j].GetComponent<DgForkRewardItem>();
				rewardItem.Init(armIdx);
				// The name holds the route key, which ClickForkNextBtn parses back into an int.
				goRewardItems[j].name = it.Current.Key;
			}
			else
			{
				goRewardItems[j].SetActive(false);
			}
		}

		nodes["GOForkGrid"].transform.GetComponent<UIGrid>().Reposition();
	}

	public void UpdateForkRewardIcon()
	{
		// Does nothing until the fork grid has been built at least once.
		if(goRewardItems.Count < 1)
		{
			return;
		}

		SetForkRewardIcon();
		nodes["GOForkGrid"].transform.GetComponent<UIGrid>().Reposition();
	}

	private void SetResetIcon()
	{			
		// The reset item is loaded once and reactivated afterwards; Init runs every time to rebind
		// the callbacks and re-read the cost.
		if(null == dgForkResetItem)
		{
			GameObject item = Manager.Resource.LoadUiResource("UI/Dungeon/DgForkResetItem", true);

			Global.Manager.UI.Util.SetChild(nodes["GOForkGrid"].GameObject, item);
			Dictionary<string, UnityNode> itemNodes = Global.Manager.UI.Util.GetAllChild(item.transform);

			dgForkResetItem = item.GetComponent<DgForkResetItem>();
		}
		else
		{
			dgForkResetItem.gameObject.SetActive(true);
		}

		dgForkResetItem.Init(OnClickButtonResetRewards, OnClickButtonResetRewardsByAds);
	}

	public void SetResetBtn()
	{
		if(null != dgForkResetItem)
		{
			dgForkResetItem.Refresh();
		}
	}

	private void SetForkNextIcon()
	{		
		if(null == nextStageBtn)
		{
			GameObject item = Manager.Resource.LoadUiResource("UI/Dungeon/DgForkNextItem", true);
			Global.Manager.UI.Util.SetChild(nodes["GONextGrp"].GameObject, item);
			UIEventListener.Get(item).onClick = ClickNextBtn;

			DgForkNextItemBase dgForkNext = item.GetComponent<DgForkNextItemBase>();
			// The countdown starts at once, so the scene loads by itself unless the player clicks
			// first.
			dgForkNext.NextAutoTime();

			nextStageBtn = item;
		}
		else
		{
			nextStageBtn.SetActive(true);
			DgForkNextItemBase dgForkNextItem = nextStageBtn.GetComponent<DgForkNextItemBase>();
			dgForkNextItem.NextAutoTime();
		}
	}
	
	private void ClickForkNextBtn(GameObject go)
	{
		// 코루틴 중지시킴
		Global.Manager.UI.Panel.CoroutineManager.Del("DgForkPanel_DungeonTimer");

		// go.name is the route key set in SetForkRewardIcon, and Convert throws if it is not
		// numeric. RouteStartIdx maps the key to the stage the chosen route starts from.
		int idx = Convert.ToInt32(go.name);
		int stageIdx = Manager.UI.Data.Dungeon.RouteStartIdx[idx];

		// 스테이지 세팅
		App.Net.Dungeon mine = Global.Data.User.Dungeons[Global.Data.User.CurrentDungeon];
		// The chosen start stage is recorded on the user's dungeon before the battle scene loads.
		mine.SetNext(stageIdx);

		EndPanel(true);
		// 전투씬으로 이동
		Manager.UI.Panel.LoadScene("Dungeon", false);
	}

	private void OnClickButtonResetRewards()
	{
		// false marks a gem-paid reset; the ad path passes true.
		Manager.UI.Data.Dungeon.RewardReset(OnResetResp, false);
	}

	private void OnClickButtonResetRewardsByAds()
	{
		// The reset request runs only from the success branch of GetAdsReward.
		ShowAds(OnCompleteShowAdsForResetRewards);
	}

	private void OnCompleteShowAdsForResetRewards()
	{
		Manager.UI.Data.Dungeon.RewardReset(OnResetResp, true);
	}

	protected void OnResetResp(string result, string reply, ReqBase reqBase)
	{
		// A failed result throws here, so nothing below touches user data.
		Singleton<ApiTrans>.Inst.IfErrorThrowException(result);
		var ack = NJson.Decode<DungeonReset.Ack>(reply);

		// 보석 감소 적용
		if (ack.remain != null)
		{
			// When present, remain replaces the stored diamond balance and is logged as
			// virtual-currency spending.
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost(ack.remain.value);

			if (ack.remain != null)
			{
				FirebaseLogEventUtil.LogEvent_EventSpendVirtualCurrency(ack.remain, "DungeonReset");
			}
		}

		// 던젼 적용
		Global.Data.User.Dungeons[ack.dungeon.Index] = ack.dungeon;

		// 갱신된 적 카운트 정보 적용
		if (ack.limitCount != null)
		{
			// Replaces the user's limited-action counts when the reply includes them.
			Global.Data.User.SetCountLimitedAction(ack.limitCount);
		}

		// Redraws the slots from the newly stored dungeon's RouteReward, then recomputes the reset
		// button's labels and covers.
		UpdateForkRewardIcon();
		SetResetBtn();
	}
	
	private void ClickNextBtn(GameObject go)
	{
		// 코루틴 중지시킴
		Global.Manager.UI.Panel.CoroutineManager.Del("DgForkPanel_DungeonTimer");

		// 전투씬으로 이동
		Manager.UI.Panel.LoadScene("Dungeon", false);
		EndPanel(true);
	}

	private void SetEvent()
	{
		UIEventListener.Get(nodes["GOCloseBtnGrp"].GameObject).onClick = ClickQuitBtn;
	}

	private void ClickQuitBtn(GameObject go)
	{
		Manager.UI.Panel.ShowPanel(UI_PANEL.DUNGEON_QUIT_PANEL);
	}

	private System.Collections.IEnumerator CRTimer()
	{
		while(true)
		{
			// Only a true result triggers a refresh of the reset button's labels and covers.
			bool is_reset = Global.Data.User.ResetCountLimitedActions();

			if (is_reset)
			{
				SetResetBtn();
			}

			yield return new WaitForSeconds(1f);
		}
	}

	// ads********************************************************************
	public void ShowAds(Action callback = null)
	{
		if (isReqAds) { return; }
		
		isReqAds = true;
		// The callback runs only if the ad succeeds, and GetAdsReward clears it whatever the
		// result.
		callbackWatchingVideo = callback;
		Manager.UI.Panel.ShowConnectingPanel();
		ShowAdsMobileDevice();
	}

	private void ShowAdsMobileDevice()
	{
		Global.Platform.Ads.Show(GetAdsReward, "rewardedVideo", "iron");
		if (GameOption.Bgm)
		{
			// Battle audio is muted during the ad only when BGM is on; GetAdsReward restores it to
			// full volume under the same check.
			Manager.Battle.Now.Audio.volume = 0f;
		}
	}
	
	private void ShowAdsUnityEditor()
	{
		GetAdsReward(ADS_RESULT.SUCCESS);
	}

	private void GetAdsReward(ADS_RESULT result)
	{
		if (GameOption.Bgm)
		{
			Manager.Battle.Now.Audio.volume = 1f;
		}

		Manager.UI.Panel.EndConnectingPanel();

		// Failure and skip each open a notice panel and success runs the stored callback; any
		// other result only clears the state below.
		if (result == ADS_RESULT.FAILED)
		{
			Manager.UI.Panel.ShowPanel(UI_PANEL.AD_FREE_PANEL);
		}
		else if (result == ADS_RESULT.SKIPPED)
		{
			Manager.UI.Panel.ShowPanel(UI_PANEL.SHORT_TIME_PANEL, new object[] { Manager.UI.Util.UIText("UI_ETC_306") });
		}
		else if (result == ADS_RESULT.SUCCESS)
		{
			if (callbackWatchingVideo != null) { callbackWatchingVideo(); }
		}

		callbackWatchingVideo = null;
		// Clearing the flag last lets the next ShowAds call go through.
		isReqAds = false;
	}
}
