/*
 * Runs the panel for a letter-collecting event. Init loads the event's table rows, builds one item
 * widget per row, then fills the widgets from the user's event data through updateUserData. A
 * claim sends a request and calls updateUserData again with the server's reply. The collect flag
 * worked out there gates the claim button and is also written to PlayerPrefs for the event
 * notification.
 */
using App.Net;
using App.Enum;
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using TBL.Data;

public class CollectTypeEventGrp
{
	private GameObject gameObject;
	private UserAlphabetEvent userData;
	private List<CAlphabetEvent> itemDataList;
	private List<GameObject> itemGOList;
	/// <summary>
	/// True only when the last refresh found a count above zero for every item widget.
	/// </summary>
	private bool canCollectReward;
	/// <summary>
	/// The box id for the info panel, taken from the first table row.
	/// </summary>
	private int rewardBoxId;

	public CollectTypeEventGrp(GameObject gameObject)
	{
		this.gameObject = gameObject;
	itemGOList = new List<GameObject>();
}

	public void Init(UserAlphabetEvent userData)
	{
		// A null argument returns before itemDataList is set, so no widgets are built.
		if (userData == null) return;
	itemDataList = Singleton<Table.Manager>.Inst.GenData.AlphabetEvent.GetList(userData.eventIndex);

	updateEventData();
	updateUserData(userData);
}

private void updateEventData()
{
	// Widgets are built only on the first call. Widget i matches itemDataList[i], and the refresh
	// also reads count i for it.
	if (itemGOList.Count <= 0)
	{
		Color color = Color.grey;
		for (int i = 0; i < itemDataList.Count; ++i)
		{
			CAlphabetEvent data = itemDataList[i];
			GameObject itemGO = Global.Manager.Resource.LoadUiResource("UI/Event/CollectTypeEventItem");
			itemGOList.Add(itemGO);

			// Row 0 goes into the first grid and any other row value into the second.
			if (data.Row == 0)
			{
				Global.Manager.UI.Util.SetChild(gameObject.transform.Find("GOCollectType/GOItemGrid1").gameObject, itemGO);
			}
			else
			{
				Global.Manager.UI.Util.SetChild(gameObject.transform.Find("GOCollectType/GOItemGrid2").gameObject, itemGO);
			}

			UILabel lb = itemGO.transform.Find("LBCollectType").GetComponent<UILabel>();
			lb.text = data.Alphabet.ToString();
			ColorUtility.TryParseHtmlString("#"+data.ColorCode,out color);
			lb.color = color;
		}

		GameObject titleGO = gameObject.transform.Find("EventTitleGrp/LBEventTitle").gameObject;
		titleGO.GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText("UI_APB_EVENTNAME");

		GameObject infoBtnGO = gameObject.transform.Find("BtnGrp/GOInfoBtnGrp").gameObject;
		EventDelegate.Add(infoBtnGO.GetComponent<UIButton>().onClick, OnClickInfoBtn);

		GameObject descGO = gameObject.transform.Find("EventTitleGrp/LBEventDesc").gameObject;
		descGO.GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText("UI_APB_DESC");
	}
}

private void updateUserData(UserAlphabetEvent userData)
{
	// Once data is stored, data for a different event index is ignored.
	if (userData == null || (this.userData != null && this.userData.eventIndex != userData.eventIndex)) return;

	// Entry i is true when count i went from 0 to above 0. For example, old 0 and new 2 give true
	// and the pop tween plays. Only the first Min(old, new) counts are compared, and the first
	// call compares none.
	List<bool> prevCountList = new List<bool>();
	if (this.userData != null)
	{
		int listCount = System.Math.Min(userData.getCountList().Count, this.userData.getCountList().Count);
		for (int i = 0; i < listCount; ++i)
		{
			prevCountList.Add(this.userData.getCountList()[i] == 0 && userData.getCountList()[i] > 0);
		}
	}

	this.userData = userData;

	GameObject leftTimeLBGo = gameObject.transform.Find("EventTitleGrp/LBLeftTime").gameObject;
	// After the end date the span is negative, so the label shows negative values.
	System.TimeSpan span = userData.getEndDate() - Global.Utils.ToLocalTime();
	leftTimeLBGo.GetComponent<UILabel>().text = string.Format(Global.Manager.UI.Util.UIText("UI_APB_REMAINTIME"), span.Days, span.Hours, span.Minutes);

	bool canCollect = true;
	// 0 before any claim and 1 after, used as the index into the first row's box ids. For example,
	// with rewardCount 3 and RewardBoxIDLength 2 it picks RewardBoxID(1).
	int rewardGet = (userData.rewardCount == 0 ? 0 : 1);
	for (int i = 0; i < itemGOList.Count; ++i)
	{
		GameObject itemGO = itemGOList[i];
		UILabel countLB = itemGO.transform.Find("LBCount").GetComponent<UILabel>();
		// A count missing from the list counts as 0, so it also blocks the claim.
		int count = (userData.getCountList().Count > i ? userData.getCountList()[i] : 0);

		if (prevCountList.Count > i && prevCountList[i])
		{
			TweenScale ts = itemGO.GetComponent<TweenScale>();
			ts.ResetToBeginning();
			ts.PlayForward();
		}

		countLB.text = ($"x{count}");

		UILabel alphaLB = itemGO.transform.Find("LBCollectType").GetComponent<UILabel>();
		CAlphabetEvent dt = itemDataList[i];
		alphaLB.alpha = (count == 0 ? 0.5f : 1.0f);

		GameObject onBGGO = itemGO.transform.Find("OnBG").gameObject;
		onBGGO.SetActive(count > 0);

		if (count <= 0)
		{
			canCollect = false;
		}

		if (i == 0 && dt.RewardBoxIDLength > rewardGet)
		{
			rewardBoxId = dt.RewardBoxID(rewardGet);
		}
	}
	canCollectReward = canCollect;

	GameObject rewardGetBtnGO = gameObject.transform.Find("BtnGrp/GORewardGetBtn").gameObject;
	rewardGetBtnGO.transform.Find("CoverGrp").gameObject.SetActive(!canCollect);
	rewardGetBtnGO.transform.Find("FirstGrp").gameObject.SetActive(userData.rewardCount <= 0);
	rewardGetBtnGO.transform.Find("LBGet").GetComponent<UILabel>().text = Global.Manager.UI.Util.UIText("UI_ETC_021");

	// Removing the handler before any re-add keeps repeated refreshes from stacking it on the
	// button.
	EventDelegate.Remove(rewardGetBtnGO.GetComponent<UIButton>().onClick, OnClickCollectRewardBtn);
	if (canCollect)
	{
		EventDelegate.Add(rewardGetBtnGO.GetComponent<UIButton>().onClick, OnClickCollectRewardBtn);
	}

	SetAlphabetEventNotify();
}

private void OnClickInfoBtn()
{
	Global.Manager.UI.Panel.ShowPanel(UI_PANEL.COLLECT_TYPE_EVENT_INFO_PANEL, rewardBoxId, userData.rewardCount);
}

public void OnClickCollectRewardBtn()
{
	// The button handler and this check both rely on the flag from the last refresh.
	if (!canCollectReward)
		return;

	Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SMALL_CONNECTING_PANEL);

	AlphaBetGetReward.Req req = new AlphaBetGetReward.Req();
	req.eventId = userData.eventIndex;

	Singleton<ApiTrans>.Inst.Push(req, delegate(string result, string reply, ReqBase reqBase) {
		// The connecting panel is closed whatever the result is.
		GameObject go = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.SMALL_CONNECTING_PANEL);
		go.GetComponent<SubBasePanel>().EndPanel();

		if (result == "success")
		{
			AlphaBetGetReward.Ack ack = NJson.Decode<AlphaBetGetReward.Ack>(reply);

			// The view is refreshed from the returned event state before any rewards are applied
			// or shown.
			updateUserData(ack.alphabetEvent);

			if (ack.rewardList != null)
			{
				RewardList rewardList = ack.rewardList;
				Global.Box.Arms.ApplyRewardList(rewardList);
				Global.Manager.UI.Panel.ShowPanel(UI_PANEL.BOX_OPEN_PANEL, rewardList, ack.boxID);
			}
		}
		else
		{
			// On failure the result string is looked up as a text key for the popup body.
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
			return;
		}
	});
}

public void SetAlphabetEventNotify()
{
	// The key carries the user's uid, so each user gets a separate 1 or 0 flag.
	PlayerPrefs.SetInt("AlphabetEventCollect" + Global.Data.User.Uid, canCollectReward ? 1 : 0);
	Global.Manager.UI.Panel.NotifyUI(UI_NOTIFY.EVENT);
}

public void SetActive(bool isActive)
{
	gameObject.SetActive(isActive);
}
}
