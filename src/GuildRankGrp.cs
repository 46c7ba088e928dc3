/*
 * Drives the guild ranking tab, which switches among three lists: members by highest stage, this
 * week's contribution and last week's contribution. Init caches the child nodes once, wires the
 * dropdown and refresh button, and starts a 60-second coroutine for the refresh cover. It then
 * chains two requests, and only when the last-week reply arrives are both contribution lists built
 * and the current list shown. Each list draws into a pool of ListItemCountMax row objects, created
 * on first display and later refilled by an EFUIWrapContent through its onInitializeItem callback.
 * Contribution rows find their member through joinRank, an index into sortList, so sortList must
 * hold the guild join list in its original order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core.Utils;
using TBL.Data;
using UnityEngine;
using App.UI;
using App.Net;
using App.Enum;
using Join = App.Net.Guild.Join;

public class GuildRankGrp
{
	/// <summary>
	/// Selects which list SetList shows and which header SetRankDropDown marks; None matches no
	/// case in SetList, while SetRankDropDown shows the stage header for it.
	/// </summary>
	private enum RankType
	{
		None,
		StageRank,
		ContributionRank,
		ContributionLastWeekRank
	}

	/// <summary>
	/// One member's summed contribution for a week, plus joinRank, the member's index in the guild
	/// join list, used both to find the Join in sortList and to break ties.
	/// </summary>
	public struct ContributionRankData
	{
		public string uuid;
		public double totalContribution;
		public int joinRank;
	}

	private GameObject gameObject;
	private Dictionary<string, UnityNode> nodes;
	private GuildPanel parentPanel;
	private GameObject memberGrid;
	private EFUIWrapContent memberWrap;
	private List<GameObject> memberPrefabPool;
	private List<Join> nowItems;
	private List<Join> sortList;
	private GameObject contributionGrid;
	private EFUIWrapContent contributionWrap;
	private List<GameObject> contributionPrefabPool;
	/// <summary>
	/// Contribution replies keyed by member uuid; each member's value is enumerated as pairs whose
	/// Value fields are summed into a total.
	/// </summary>
	private StringMap<GuildContribution.Ack.Data> contributionItems;
	private StringMap<GuildContribution.Ack.Data> contributionLastWeekItems;
	/// <summary>
	/// Ranked copies of the two contribution maps, rebuilt on every last-week reply.
	/// </summary>
	private List<ContributionRankData> nowContributionItems = null;
	private List<ContributionRankData> nowContributionLastWeekItems = null;
	private RankType nowRankType;

	/// <summary>
	/// Number of row objects created per pool; the wrap content reuses these rows for lists of any
	/// length.
	/// </summary>
	private int ListItemCountMax = 8;

	public GuildRankGrp(GameObject gameObject)
	{
		this.gameObject = gameObject;
	}

	/// <summary>
	/// Orders higher totals first, then lower joinRank first. Example: totals 300 and 120 return
	/// -1, so 300 leads; equal totals of 50 with joinRank 2 and 5 also return -1, so the earlier
	/// joiner leads.
	/// </summary>
	public int CompareContribution(ContributionRankData x, ContributionRankData y)
	{
		if (x.totalContribution > y.totalContribution)
			return -1;
		if (x.totalContribution < y.totalContribution)
			return 1;
		if (x.joinRank > y.joinRank)
			return 1;
		if (x.joinRank < y.joinRank)
			return -1;
		return 0;
	}

	/// <summary>
	/// Can run again on later openings. Nodes, pools and the starting StageRank type are set only
	/// on the first call, while click handlers, the refresh coroutine, the panel-end subscription
	/// and the contribution request are set on every call. refreshContributionRank is not read
	/// here.
	/// </summary>
	public void Init(GuildPanel guildPanel, bool refreshContributionRank)
	{
		parentPanel = guildPanel;

		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(gameObject.transform);

			memberGrid = nodes["GOStageRankGrid"].GameObject;
			memberWrap = memberGrid.GetComponent<EFUIWrapContent>();
			memberPrefabPool = new List<GameObject>();

			contributionGrid = nodes["GOMemberItemGrid"].GameObject;
			contributionWrap = contributionGrid.GetComponent<EFUIWrapContent>();
			contributionPrefabPool = new List<GameObject>();

			nowRankType = RankType.StageRank;
		}

		SetClickEvent();

		SetRefreshBtn();
		// Registered under a name so EndPanelEvent can remove it; CRUpdateRefreshBtn loops until
		// then.
		Global.Manager.UI.Panel.CoroutineManager.Add("GuildRankRefresh",
		CRUpdateRefreshBtn());

		// EndPanelEvent unsubscribes itself, so each Init adds one handler that lives until the
		// panel ends.
		parentPanel.OnEndPanelEvt += EndPanelEvent;

		nodes["GORankDropDownList"].GameObject.SetActive(false);

		// Starts the request chain: OnRecvContributionRankList asks for last week's data, and the
		// list is drawn only after that second reply.
		Global.Data.Guild.GetNowContribution(OnRecvContributionRankList);
	}

	public void EndPanelEvent()
	{
		Global.Manager.UI.Panel.CoroutineManager.Del("GuildRankRefresh");
		parentPanel.OnEndPanelEvt -= EndPanelEvent;
	}

	private void OnRecvContributionRankList(Exception error, ReqBase req)
	{
		// The error argument is not checked; the request is cast straight to the contribution ack
		// and its data replaces contributionItems.
		var ack = (GuildContribution.Ack)req;
		contributionItems = ack.data;

		Global.Data.Guild.GetContributionLastWeekRank(OnRecvContributionLastRankList);
	}

	private void OnRecvContributionLastRankList(Exception error, ReqBase req)
	{
		var ack = (GuildContribution.Ack)req;
		contributionLastWeekItems = ack.data;

		// Both ranked lists are rebuilt before SetList, so whichever type is current gets fresh
		// rows; on the first Init nowRankType is StageRank, whose display fills sortList.
		SortContributionList();
		SortLastContributionList();

		SetList(nowRankType);
		SetRankDropDown(nowRankType);
	}

	public void Visible(bool isVisible)
	{
		gameObject.SetActive(isVisible);
	}

	/// <summary>
	/// Hides every group, then shows only the one for type.
	/// </summary>
	private void SetList(RankType type)
	{
		nowRankType = type;

		nodes["GOStageRankGrp"].GameObject.SetActive(false);
		nodes["GOContributionRankGrp"].GameObject.SetActive(false);
		nodes["LBRankPeriod"].GameObject.SetActive(false);
		nodes["GORefreshBtn"].GameObject.SetActive(false);

		switch (type)
		{
		case RankType.StageRank:
			SetStageRankList();
			break;
		case RankType.ContributionRank:
			SetContributionRankList();
			// Only this week's list offers the refresh button; last week's shows its period label
			// instead.
			nodes["GORefreshBtn"].GameObject.SetActive(true);
			break;
		case RankType.ContributionLastWeekRank:
			SetContributionLastWeekRankList();
			nodes["LBRankPeriod"].GameObject.SetActive(true);
			break;
		}
	}

	private void SetClickEvent()
	{
		// Handlers are cleared before being added because Init can run more than once on the same
		// nodes.
		nodes["GORankDropdownBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(nodes["GORankDropdownBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickRankDropdown);

		UIEventListener.Get(nodes["LBStageRank"].GameObject).onClick = null;
		UIEventListener.Get(nodes["LBStageRank"].GameObject).onClick = (GameObject go) =>
		{
			OnClickDropdownList(RankType.StageRank);
		};

		UIEventListener.Get(nodes["LBWeekRank"].GameObject).onClick = null;
		UIEventListener.Get(nodes["LBWeekRank"].GameObject).onClick = (GameObject go) =>
		{
			OnClickDropdownList(RankType.ContributionRank);
		};

		UIEventListener.Get(nodes["LBLastWeekRank"].GameObject).onClick = null;
		UIEventListener.Get(nodes["LBLastWeekRank"].GameObject).onClick = (GameObject go) =>
		{
			OnClickDropdownList(RankType.ContributionLastWeekRank);
		};

		UIEventListener.Get(nodes["GORefreshBtn"].GameObject).onClick = null;
		UIEventListener.Get(nodes["GORefreshBtn"].GameObject).onClick = (GameObject go) =>
		{
			OnClickRefreshBtn();
		};
	}

	bool rankSelectDropdownOpen = false;
	EventDelegate clickEvent;

	/// <summary>
	/// Always collapses the dropdown and marks only the header text and icon for type.
	/// </summary>
	private void SetRankDropDown(RankType type)
	{
		rankSelectDropdownOpen = false;
		PlayDropdownAni(rankSelectDropdownOpen);

		nodes["SPStageRank"].GameObject.SetActive(false);
		nodes["SPContributionRank"].GameObject.SetActive(false);
		nodes["SPContributionLastRank"].GameObject.SetActive(false);

		if (type == RankType.StageRank || type == RankType.None)
		{
			nodes["LBSelectRankName"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_150");
			nodes["SPStageRank"].GameObject.SetActive(true);
		}
		else if (type == RankType.ContributionRank)
		{
			nodes["LBSelectRankName"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_151");
			nodes["SPContributionRank"].GameObject.SetActive(true);
		}
		else if (type == RankType.ContributionLastWeekRank)
		{
			nodes["LBSelectRankName"].Label.text = Global.Manager.UI.Util.UIText("UI_GUILD_152");
			nodes["SPContributionLastRank"].GameObject.SetActive(true);
		}
	}

	private void PlayDropdownAni(bool isOpen)
	{
		if (isOpen == true)
		{
			nodes["GORankDropDownList"].GameObject.SetActive(true);
			nodes["GORankDropDownList"].GameObject.GetComponent<UITweener>().PlayForward();
		}
		else
		{
			nodes["GORankDropDownList"].GameObject.GetComponent<UITweener>().PlayReverse();

			clickEvent = new EventDelegate(delegate
			{
				nodes["GORankDropDownList"].GameObject.SetActive(false);

				nodes["GORankDropDownList"].GameObject.GetComponent<UITweener>().RemoveOnFinished(clickEvent);
			});
		}
	}

	private void OnClickRankDropdown()
	{
		// Toggles the open flag; SetRankDropDown resets it to false whenever a list is picked.
		rankSelectDropdownOpen = !rankSelectDropdownOpen;
		PlayDropdownAni(rankSelectDropdownOpen);
	}

	private void OnClickDropdownList(RankType type)
	{
		SetRankDropDown(type);

		// The header is updated first even when the same list is picked again; returning here
		// avoids rebuilding an unchanged list.
		if (type == nowRankType)
		{
			return;
		}

		SetList(type);
	}

	/// <summary>
	/// Applies a 60-second cooldown held in shared guild data. Example: last press at 1000 and now
	/// 1045 gives a gap of 45, so only the cover is updated and no request is sent; at 1060 the gap
	/// is 60 and the refresh proceeds. A stored time of 0 or less skips the check.
	/// </summary>
	private void OnClickRefreshBtn()
	{
		double guildRefreshTime = Global.Data.Guild.guildRefreshBtnTime;
		long secs = Global.Utils.Secs();

		if (guildRefreshTime > 0)
		{
			var dif = secs - guildRefreshTime;

			if (dif < 60)
			{
				SetRefreshBtn();
				return;
			}
		}

		Global.Data.Guild.guildRefreshBtnTime = Global.Utils.Secs();
		// Sets the guild data flag before requesting; the reply re-enters
		// OnRecvContributionRankList and rebuilds both ranked lists.
		Global.Data.Guild.GuildContributionListRefresh = true;
		Global.Data.Guild.GetNowContribution(OnRecvContributionRankList);

		SetRefreshBtn();
	}

	private void SetRefreshBtn()
	{
		double guildRefreshTime = Global.Data.Guild.guildRefreshBtnTime;
		long secs = Global.Utils.Secs();

		if (guildRefreshTime > 0)
		{
			var dif = secs - guildRefreshTime;

			// Inside the 60-second window the disabled cover stays on. Outside it, the cover is
			// hidden.
			if (dif < 60)
			{
				nodes["GOCoverDesable"].GameObject.SetActive(true);
				return;
			}
		}

		nodes["GOCoverDesable"].GameObject.SetActive(false);
	}

	/// <summary>
	/// Rechecks the cover once a minute, so the cover can stay up to a minute past the window
	/// unless a click calls SetRefreshBtn sooner.
	/// </summary>
	private IEnumerator CRUpdateRefreshBtn()
	{
		while (true)
		{
			yield return new WaitForSeconds(60);
			SetRefreshBtn();
		}
	}

	/// <summary>
	/// Rebuilds sortList and nowItems on each visit, but creates the row pool only when it is
	/// empty, filling each of the 8 rows with the member at that index or hiding it; the wrap
	/// content then takes over.
	/// </summary>
	private void SetStageRankList()
	{
		nodes["GOStageRankGrp"].GameObject.SetActive(true);

		SetStageRankSort();

		if (memberPrefabPool == null)
		{
			memberPrefabPool = new List<GameObject>();
		}

		if (memberPrefabPool.Count < 1)
		{
			for (var i = 0; i < ListItemCountMax; i++)
			{
				if (nowItems.Count > i)
				{
					StageRankAllocate(nowItems[i], i);
				}
				else
				{
					StageRankAllocate(null, i);
				}
			}
			memberGrid.GetComponent<UIGrid>().Reposition();
		}

		SetStageRankListItem();
	}

	/// <summary>
	/// Reuses the same sortList instance, clearing and refilling it from joins, so contribution
	/// rows still index into it after this runs.
	/// </summary>
	private void SetStageRankSort()
	{
		if (sortList == null)
		{
			sortList = new List<Join>();
		}
		else
		{
			sortList.Clear();
		}

		foreach (var item in Global.Data.Guild.Data.joins)
		{
			sortList.Add(item);
		}

		// Sorts by maxLv, highest first. sortList keeps the join order, the index target for
		// joinRank in the contribution lists.
		nowItems = sortList.OrderByDescending
		(
			x => (int)x.maxLv
		).ToList();
	}

	private void SetStageRankListItem()
	{
		// Wrap Setting
		memberWrap.onInitializeItem = StageRankOnInitializeItem;
		StageRankSortList();
	}

	/// <summary>
	/// Callback from memberWrap for each visible row. realIndex can be negative, so its absolute
	/// value picks the member, and rows past the end of nowItems are hidden. No rank is passed, so
	/// the row's rank argument defaults to 0, which SEASON rows ignore.
	/// </summary>
	void StageRankOnInitializeItem(GameObject go, int wrapIndex, int realIndex)
	{
		if (nowItems.Count > Mathf.Abs(realIndex))
		{
			Join listItem = nowItems[Mathf.Abs(realIndex)];
			var guildRankStageItems = go.GetComponent<GuildRankStageItem>();
			guildRankStageItems.Init(listItem, GuildRankStageItem.CANDY_TYPE.SEASON);

			go.name = listItem.nick;
			go.SetActive(true);
		}
		else
		{
			go.SetActive(false);
		}
	}

	void StageRankSortList()
	{
		// Sets the scroll range to the member count before re-laying the rows.
		memberWrap.SetMinMaxIndex(nowItems.Count);
		memberWrap.ResetClipping();
		memberWrap.SortBasedOnScrollMovement();
	}

	/// <summary>
	/// Loads one row prefab under memberGrid; empty slots are created hidden so the pool still gets
	/// a full set of rows.
	/// </summary>
	private void StageRankAllocate(Join listItem, int _rank)
	{
		GameObject go = Global.Manager.Resource.LoadUiResource("UI/Guild/GuildRankStageItem");
		Global.Manager.UI.Util.SetChild(memberGrid, go);
		UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();

		if (listItem != null)
		{
			var guildRankStageItems = go.GetComponent<GuildRankStageItem>();
			guildRankStageItems.Init(listItem, GuildRankStageItem.CANDY_TYPE.SEASON, _rank);
			go.SetActive(true);
		}
		else
		{
			go.SetActive(false);
		}

		if (trigger != null)
		{
			EventDelegate eventDelegate = new EventDelegate();
			// Bound by method name, so CallUserInfoDetail on the row component is reached even
			// though it is private.
			eventDelegate.Set(go.GetComponent<GuildRankStageItem>(),
			"CallUserInfoDetail");
			trigger.onClick.Add(eventDelegate);
		}

		memberPrefabPool.Add(go);
	}

	// 주간 기여도 리스트
	private void SetContributionRankList()
	{
		nodes["GOContributionRankGrp"].GameObject.SetActive(true);

		nodes["GOThisWeekTitleGrp"].GameObject.SetActive(true);
		nodes["GOLastWeekTitleGrp"].GameObject.SetActive(false);

		if (contributionPrefabPool == null)
		{
			contributionPrefabPool = new List<GameObject>();
		}

		if (contributionPrefabPool.Count < 1)
		{
			for (var i = 0; i < ListItemCountMax; i++)
			{
				// Each ranked entry points back into sortList through joinRank, so sortList must
				// already be filled by a stage-rank visit before this runs.
				if (nowContributionItems.Count > i)
				{
					var data = nowContributionItems[Mathf.Abs(i)];
					var listItem = sortList[data.joinRank];

					// A member missing from the reply still gets a row, with null data passed to
					// it.
					if (contributionItems.ContainsKey(data.uuid))
					{
						ContributionAllocation(listItem, contributionItems[data.uuid], i);
					}
					else
					{
						ContributionAllocation(listItem, null, i);
					}
				}
				else
				{
					ContributionAllocation(null, null, i);
				}
			}
		}

		SetContributionRankListItem();
	}

	private void SetContributionRankListItem()
	{
		// Wrap Setting
		contributionWrap.onInitializeItem = ContributionOnInitializeItem;
		ContributionRankSortList();
	}

	/// <summary>
	/// Same pattern as the stage callback; realIndex is passed to the row as its rank.
	/// </summary>
	void ContributionOnInitializeItem(GameObject go, int wrapIndex, int realIndex)
	{
		if (nowContributionItems.Count > Mathf.Abs(realIndex))
		{
			var data = nowContributionItems[Mathf.Abs(realIndex)];
			var listItem = sortList[data.joinRank];
			GuildContribution.Ack.Data value = null;
			if (contributionItems.ContainsKey(data.uuid))
			{
				value = contributionItems[data.uuid];
			}

			var guildRankContributionItem = go.GetComponent<GuildRankContributionItem>();
			guildRankContributionItem.Init(listItem, value, realIndex);
			
			go.name = listItem.nick;
			go.SetActive(true);
		}
		else
		{
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Shared by both contribution lists, so the pool built by whichever list is shown first also
	/// serves the other. Unlike stage rows, the trigger's onClick is cleared before the handler is
	/// added.
	/// </summary>
	private void ContributionAllocation(Join item, GuildContribution.Ack.Data data, int rank)
	{
		GameObject go = Global.Manager.Resource.LoadUiResource("UI/Guild/GuildRankContributionItem");
		Global.Manager.UI.Util.SetChild(contributionGrid, go);
		UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();

		if (item != null)
		{
			var guildRankContributionItem = go.GetComponent<GuildRankContributionItem>();
			guildRankContributionItem.Init(item, data, rank);
			go.SetActive(true);
		}
		else
		{
			go.SetActive(false);
		}

		if (trigger != null)
		{
			EventDelegate eventDelegate = new EventDelegate();
			eventDelegate.Set(go.GetComponent<GuildRankContributionItem>(), "CallUserInfoDetail");
			trigger.onClick.Clear();
			trigger.onClick.Add(eventDelegate);
		}

		contributionPrefabPool.Add(go);
	}

	private void ContributionRankSortList()
	{
		// Sets the scroll range to the ranked entry count before re-laying the rows.
		contributionWrap.SetMinMaxIndex(nowContributionItems.Count);
		contributionWrap.ResetClipping();
		contributionWrap.SortBasedOnScrollMovement();
	}

	// 지난주 기여도 리스트
	private void SetContributionLastWeekRankList()
	{
		// Uses the same group, pool and wrap as this week's list and only swaps the title groups.
		nodes["GOContributionRankGrp"].GameObject.SetActive(true);

		nodes["GOThisWeekTitleGrp"].GameObject.SetActive(false);
		nodes["GOLastWeekTitleGrp"].GameObject.SetActive(true);

		if (contributionPrefabPool.Count < 1)
		{
			for (var i = 0; i < ListItemCountMax; i++)
			{
				if (nowContributionLastWeekItems.Count > i)
				{
					var data = nowContributionLastWeekItems[Mathf.Abs(i)];
					var listItem = sortList[data.joinRank];

					if (contributionLastWeekItems.ContainsKey(data.uuid))
					{
						ContributionAllocation(listItem, contributionLastWeekItems[data.uuid], i);
					}
					else
					{
						ContributionAllocation(listItem, null, i);
					}
				}
				else
				{
					ContributionAllocation(null, null, 0);
				}
			}
		}

		SetContributionLastWeekListItem();
	}

	private void SetContributionLastWeekListItem()
	{
		// Wrap Setting
		contributionWrap.onInitializeItem = ContributionLastWeekOnInitializeItem;
		ContributionLastWeekSortList();
	}

	public void ContributionLastWeekOnInitializeItem(GameObject go, int wrapIndex, int realIndex)
	{
		if (nowContributionLastWeekItems.Count > Mathf.Abs(realIndex))
		{
			var data = nowContributionLastWeekItems[Mathf.Abs(realIndex)];
			var listItem = sortList[data.joinRank];
			GuildContribution.Ack.Data value = null;
			if (contributionLastWeekItems.ContainsKey(data.uuid))
			{
				value = contributionLastWeekItems[data.uuid];
			}

			var guildRankContributionItem = go.GetComponent<GuildRankContributionItem>();
			guildRankContributionItem.Init(listItem, value, realIndex);

			go.name = listItem.nick;
			go.SetActive(true);
		}
		else
		{
			go.SetActive(false);
		}
	}

	void ContributionLastWeekSortList()
	{
		contributionWrap.SetMinMaxIndex(nowContributionLastWeekItems.Count);
		contributionWrap.ResetClipping();
		contributionWrap.SortBasedOnScrollMovement();
	}

	/// <summary>
	/// Builds one entry per joined member by summing the values in that member's contributionItems
	/// entry, or 0 if the member is absent. Example: values 100 and 20 give a total of 120. The
	/// entries are then sorted with CompareContribution. If anything throws, the catch leaves the
	/// list as filled so far and unsorted.
	/// </summary>
	private void SortContributionList()
	{
		try
		{
			if (nowContributionItems == null)
			{
				nowContributionItems = new List<ContributionRankData>();
			}

			nowContributionItems.Clear();

			var index = 0;
			foreach (var item in Global.Data.Guild.Data.joins)
			{
				// struct 초기화
				ContributionRankData tempMember = new ContributionRankData();

				tempMember.uuid = item.uuid;
				double tempContribution = 0;
				if (contributionItems.ContainsKey(tempMember.uuid))
				{
					foreach (var category in contributionItems[tempMember.uuid])
					{
						tempContribution += category.Value;
					}
				}
				tempMember.totalContribution = tempContribution;
				// joinRank is the member's position in joins, which sortList keeps by index.
				tempMember.joinRank = index;

				index++;

				nowContributionItems.Add(tempMember);
			}	

			// joinRank is unique per entry, so CompareContribution returns 0 only when an entry is
			// compared with itself, and the order is fully determined.
			nowContributionItems.Sort(CompareContribution);
		}
		catch (Exception)
		{
			// Skip sorting...
		}
	}
	 
	/// <summary>
	/// Same steps as SortContributionList, but over contributionLastWeekItems.
	/// </summary>
	private void SortLastContributionList()
	{
		try
		{
			if (nowContributionLastWeekItems == null)
			{
				nowContributionLastWeekItems = new List<ContributionRankData>();
			}

			nowContributionLastWeekItems.Clear();

			var index = 0;
			foreach (var item in Global.Data.Guild.Data.joins)
			{
				// struct 초기화
				ContributionRankData tempMember = new ContributionRankData();

				tempMember.uuid = item.uuid;
				double tempContribution = 0;
				if (contributionLastWeekItems.ContainsKey(tempMember.uuid))
				{
					foreach (var category in contributionLastWeekItems[tempMember.uuid])
					{
						tempContribution += category.Value;
					}
				}
				tempMember.totalContribution = tempContribution;
				tempMember.joinRank = index;

				index++;

				nowContributionLastWeekItems.Add(tempMember);
			}	

			nowContributionLastWeekItems.Sort(CompareContribution);
		}
		catch (Exception)
		{
			// skip...
		}
	}
}
