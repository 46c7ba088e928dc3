/*
 * Shows the game's current events as a row of tab buttons and displays one content group at a
 * time. On first Init it builds seven content groups under the "GOEventGrp" node. It then asks the
 * server for event-join data. A successful reply drives SetData, which refreshes the diamond
 * label, decides which tabs are visible, picks the open tab and shows the matching group. A
 * coroutine registered as "Event_Timer" checks once a second and re-runs SetData when the tracked
 * payment end time passes. It also refetches when the local calendar day changes while the
 * attendance reward flag is 1. Almost every method reads the shared eventJoinAck and nowEventType
 * fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TBL.Data;
using App;
using App.Enum;
using App.Net;
using static App.Net.EventJoin;
using App.UI;
using Core.Utils;
using UnityEngine;
using static Global;

public class EventPanel : TSBasePanel
{
	/// <summary>
	/// Each member's integer value is also the index of its tab in eventItems, because SetEventList
	/// casts the loop index back to this type. Max is only the tab count, and reordering members
	/// reorders the tabs.
	/// </summary>
	public enum EventType
	{
		CollectTypeEvent,
		ReturnUserReward,
		ShopItemPackageEvent,
		OneDayEvent,
		PaymentEvent,
		WeekendsPaymentEvent,
		HolydayPaymentEvent,
		Max,
	}

	/// <summary>
	/// Maps child node names to nodes and is filled once. While it is null the panel has not been
	/// built, and Init uses that to run its one-time setup.
	/// </summary>
	private Dictionary<string, UnityNode> nodes = null;
	/// <summary>
	/// Holds the last decoded server reply and is replaced on each successful EventJoinGet.
	/// SetEventList and SetEventType read it, so they depend on at least one successful reply.
	/// </summary>
	private Ack eventJoinAck;
	/// <summary>
	/// A null ByteBuffer on this value means no special package is on offer, both here and in
	/// RefreshShopItemPackage.
	/// </summary>
	private CBilling eventShopItemPackage;

	private CollectTypeEventGrp collectTypeEventGrp;
	private PaymentEventGrp paymentEventGrp;
	/// <summary>
	/// weekPaymentEventGrp serves the WEEKENDS group type and specialPaymentEventGrp serves
	/// HOLIDAY. All three share the same prefab.
	/// </summary>
	private PaymentEventGrp weekPaymentEventGrp;
	private PaymentEventGrp specialPaymentEventGrp;
	private OneDayEventGrp oneDayEventGrp;
	private ShopItemPackageEventGrp shopItemPackageEventGrp;
	private ReturnUserRewardGrp returnUserRewardGrp;
	
	/// <summary>
	/// Holds one tab per EventType member below Max, with the list index equal to the enum value.
	/// </summary>
	private List<EventListItem> eventItems;

	/// <summary>
	/// Holds an end time in the same units as Global.Utils.Secs(), and 0 means nothing is being
	/// watched. The three payment cases overwrite it in enum order, so when several are live the
	/// holiday end time is the one kept.
	/// </summary>
	private long paymentEventEndTime = 0;
	
	/// <summary>
	/// The timer compares only the year, month and day of this value, not the time of day.
	/// </summary>
	private DateTime attendDay;

	private EventType nowEventType;
	
	/// <summary>
	/// Set by RefreshPanel and handed out once by GetReturnUserRewardKarmaValue.
	/// </summary>
	private string returnUserRewardKarmaValue = String.Empty;
	
	public override void Init(App.Enum.UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);

		// The groups attach under nodes["GOEventGrp"], so nodes must be filled first. A reused
		// panel skips this block and keeps its existing groups.
		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(transform);
			SetPaymentEventGrp();
			SetWeekPaymentEventGrp();
			SetSpecialPaymentEventGrp();
			SetOnedayEventGrp();
			SetShopItemPackageEventGrp();
			SetReturnUserRewardGrp();
			SetCollectItemEventGrp();
			SetClickEvent();
		}

		// These reset on every opening, so a stale end time or date from a previous session cannot
		// trigger the timer.
		paymentEventEndTime = 0;
		attendDay = Global.Utils.ToLocalTime();

		EventJoinGet();
		
		// The fixed key is what OnClickCloseBtn uses to remove the timer.
		Global.Manager.UI.Panel.CoroutineManager.Add("Event_Timer", EventTimer());
	}

	public void EventJoinGet()
	{
		// The connecting overlay is closed at the top of the callback whatever the result.
		Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
		Singleton<ApiTrans>.Inst.Push(new Req(), (result, reply, reqBase) =>
		{
			var panel = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
			panel.GetComponent<SubBasePanel>().EndPanel();

			// Any other result string is passed to UIText as the popup body key.
			if (result == "success")
			{
				eventJoinAck = NJson.Decode<Ack>(reply);
				// The account state is stored before SetData because the ReturnUserReward tab
				// reads it back through GetAccountState.
				Global.Data.User.SetAccountState(eventJoinAck.accountState);
				SetData();

				if (oneDayEventGrp != null)
				{
					oneDayEventGrp.SetAttendEventNotify(eventJoinAck.attend.isReward == 1);
				}
			}
			else
			{
				Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
			}
		});		
	}
	
	/// <summary>
	/// The order matters: SetEventList activates tabs, SetOpenTab reads which tabs are active, and
	/// SetEventType shows the group for the chosen tab.
	/// </summary>
	private void SetData()
	{
		ResetDiaValue();
		SetEventList();
		SetOpenTab();
		SetEventType();

	}

	private void SetOpenTab()
	{
		// The first active tab in enum order opens. For example, if CollectTypeEvent is hidden but
		// ReturnUserReward is shown, ReturnUserReward opens. SetEventList always activates the
		// OneDayEvent tab, so the else branch is reached only if no tabs exist.
		var activeEventItem = eventItems.FirstOrDefault(eventItem => eventItem.GetActive());
		if (activeEventItem != null)
		{
			nowEventType = activeEventItem.EventType;
		}
		else
		{
			nowEventType = EventType.OneDayEvent;
		}
	}

	private void SetEventList()
	{
		if (eventItems == null)
		{
			eventItems = new List<EventListItem>();
		}

		// Tabs are created once. Later calls reuse them and only change visibility and content.
		if (eventItems.Count <= 0)
		{
			// EventType만큼 만들어 놓는다.
			for (int i = 0; i < (int)EventType.Max; i++)
			{
				GameObject obj = Global.Manager.Resource.LoadUiResource("UI/Event/EventListItem", true);
				Global.Manager.UI.Util.SetChild(nodes["GOEventBtnGrid"].GameObject, obj);

				EventListItem eventItem = new EventListItem(obj);
				eventItems.Add(eventItem);
			}
		}

		// 셋팅 가능한 녀석들만 활성화 시킨다.
		for (int i = 0; i < eventItems.Count; i++)
		{
			// Every tab is hidden first, so only the cases below that qualify become visible
			// again.
			eventItems[i].SetActive(false);
			switch ((EventType) i)
			{
				case EventType.OneDayEvent:
					eventItems[i].SetActive(true);
					eventItems[i].InitForOneDayEvent(eventJoinAck.attend.group);
					eventItems[i].SetClickEvent(OnClickEventListItem);
					break;
				case EventType.PaymentEvent:
					// Only the first returned event supplies the end time shown on the tab and
					// watched by the timer.
					List<EventItem> iAPEvent = Global.Info.Events.GetIAPEvent((int) PAYMENT_EVENT_GROUP_TYPE.ORDINARY_TIMES);
					if (iAPEvent.Count > 0)
					{
						eventItems[i].SetActive(true);
						paymentEventEndTime = iAPEvent[0].end;
						eventItems[i].Init((EventType) i, iAPEvent[0].end);
						eventItems[i].SetClickEvent(OnClickEventListItem);
					}
					else
					{
						eventItems[i].SetActive(false);
					}
					break;
				case EventType.WeekendsPaymentEvent:
					List<EventItem> weekendsIAPEvent = Global.Info.Events.GetIAPEvent((int) PAYMENT_EVENT_GROUP_TYPE.WEEKENDS);
					if (weekendsIAPEvent.Count > 0)
					{
						eventItems[i].SetActive(true);
						paymentEventEndTime = weekendsIAPEvent[0].end;
						eventItems[i].Init((EventType) i, weekendsIAPEvent[0].end);
						eventItems[i].SetClickEvent(OnClickEventListItem);
					}
					else
					{
						eventItems[i].SetActive(false);
					}
					break;
				case EventType.HolydayPaymentEvent:
					List<EventItem> holidayIAPEvent = Global.Info.Events.GetIAPEvent((int) PAYMENT_EVENT_GROUP_TYPE.HOLIDAY);
					if (holidayIAPEvent.Count > 0)
					{
						eventItems[i].SetActive(true);
						paymentEventEndTime = holidayIAPEvent[0].end;
						eventItems[i].Init((EventType) i, holidayIAPEvent[0].end);
						eventItems[i].SetClickEvent(OnClickEventListItem);
					}
					else
					{
						eventItems[i].SetActive(false);
					}
					break;
				case EventType.ShopItemPackageEvent:
					// 현재 이벤트 한개만 유효함.
					eventShopItemPackage = EventUtil.GetSpecialPackageItem();
					// The tab appears only when a package is present.
					if (eventShopItemPackage.ByteBuffer != null)
					{
						eventItems[i].SetActive(true);
						eventItems[i].Init((EventType) i, eventShopItemPackage.ProductID);
						eventItems[i].SetClickEvent(OnClickEventListItem);
					}
					break;
				case EventType.ReturnUserReward:
					ACCOUNT_STATE accountState = Global.Data.User.GetAccountState();

					// The return-reward tab stays visible until the server reports the reward as
					// taken.
					if (eventJoinAck.accountStateRewarded == false)
					{
						eventItems[i].SetActive(true);
						eventItems[i].Init((EventType) i, accountState);
						eventItems[i].SetClickEvent(OnClickEventListItem);
					}
					break;
				case EventType.CollectTypeEvent:
					// The collect tab needs both an alphabetEvent and an end date later than the
					// current local time.
					if (eventJoinAck.alphabetEvent != null && eventJoinAck.alphabetEvent.getEndDate() > Global.Utils.ToLocalTime())
					{
						eventItems[i].SetActive(true);
						eventItems[i].InitCollectTypeEvent();
						eventItems[i].SetClickEvent(OnClickEventListItem);
					}
					break;
			}
		}

		// The grid is laid out again after visibility changes.
		UIGrid uiGrid = nodes["GOEventBtnGrid"].GameObject.GetComponent<UIGrid>();
		if (uiGrid)
		{
			uiGrid.Reposition();
		}
	}

	private void SetPaymentEventGrp()
	{
		if (paymentEventGrp == null)
		{
			GameObject obj = Global.Manager.Resource.LoadUiResource("UI/Event/PaymentEventGrp", true);
			paymentEventGrp = new PaymentEventGrp(obj);
			Global.Manager.UI.Util.SetChild(nodes["GOEventGrp"].GameObject, obj);
			paymentEventGrp.SetActive(false);
		}
	}
	private void SetWeekPaymentEventGrp()
	{
		if (weekPaymentEventGrp == null)
		{
			GameObject obj = Global.Manager.Resource.LoadUiResource("UI/Event/PaymentEventGrp", true);
			weekPaymentEventGrp = new PaymentEventGrp(obj);
			Global.Manager.UI.Util.SetChild(nodes["GOEventGrp"].GameObject, obj);
			weekPaymentEventGrp.SetActive(false);
		}
	}
	private void SetSpecialPaymentEventGrp()
	{
		if (specialPaymentEventGrp == null)
		{
			GameObject obj = Global.Manager.Resource.LoadUiResource("UI/Event/PaymentEventGrp", true);
			specialPaymentEventGrp = new PaymentEventGrp(obj);
			Global.Manager.UI.Util.SetChild(nodes["GOEventGrp"].GameObject, obj);
			specialPaymentEventGrp.SetActive(false);
		}
	}

	private void SetOnedayEventGrp()
	{
		if (oneDayEventGrp == null)
		{
			GameObject obj = Global.Manager.Resource.LoadUiResource("UI/Event/OneDayEventGrp", true);
			oneDayEventGrp = new OneDayEventGrp(obj);
			Global.Manager.UI.Util.SetChild(nodes["GOEventGrp"].GameObject, obj);
			oneDayEventGrp.SetActive(false);
		}
	}

	private void SetShopItemPackageEventGrp()
	{
		if (shopItemPackageEventGrp == null)
		{
			GameObject obj = Global.Manager.Resource.LoadUiResource("UI/Event/ShopItemPackageEventGrp", true);
			shopItemPackageEventGrp = new ShopItemPackageEventGrp(obj);
			shopItemPackageEventGrp.listInit = ShopItemPackageEventInit;
			Global.Manager.UI.Util.SetChild(nodes["GOEventGrp"].GameObject, obj);
			shopItemPackageEventGrp.SetActive(false);
		}
	}

	private void SetReturnUserRewardGrp()
	{
		if (returnUserRewardGrp == null)
		{
			GameObject obj = Global.Manager.Resource.LoadUiResource("UI/Event/ReturnUserRewardGrp", true);
			returnUserRewardGrp = new ReturnUserRewardGrp(obj);
			Global.Manager.UI.Util.SetChild(nodes["GOEventGrp"].GameObject, obj);
			returnUserRewardGrp.SetActive(false);
		}
	}

	private void SetCollectItemEventGrp()
	{
		if (collectTypeEventGrp == null)
		{
			GameObject obj = Global.Manager.Resource.LoadUiResource("UI/Event/CollectTypeEventGrp", true);
			collectTypeEventGrp = new CollectTypeEventGrp(obj);
			Global.Manager.UI.Util.SetChild(nodes["GOEventGrp"].GameObject, obj);
			collectTypeEventGrp.SetActive(false);
		}
	}
	/// <summary>
	/// Only diamond changes update the label in this panel.
	/// </summary>
	public override void UpdateAsset(App.Enum.ASSET type)
	{
		if (type == App.Enum.ASSET.DIAMOND)
			ResetDiaValue();
	}

	private void ResetDiaValue()
	{
		// The "n0" format adds group separators and drops decimals, so 12345 becomes "12,345"
		// under an English culture.
		nodes["LBDia"].Label.text = Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].Value.ToString("n0");
	}

	private void OnClickDiaPlusBtn()
	{
		Global.Manager.UI.Panel.CloseAllSubPanel();
		Global.Manager.UI.Panel.ShowPanel( App.Enum.UI_PANEL.SHOP_PANEL , (int)SHOP_SUB_TYPE.OTHERS );
	}

	private void SetClickEvent()
	{
		// Existing listeners are cleared before adding, so each button ends up with exactly one
		// handler from this panel.
		nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);
		
		nodes["GOPlusBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(nodes["GOPlusBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickDiaPlusBtn);
	}

	private void OnClickCloseBtn()
	{
		// The timer is removed before closing so it does not keep polling after the panel ends.
		Global.Manager.UI.Panel.CoroutineManager.Del("Event_Timer");
		EndPanel();
	}

	private void OnClickEventListItem(EventType selectType)
	{
		// Clicking the tab that is already open does nothing.
		if (nowEventType == selectType) return;

		nowEventType = selectType;

		SetEventType();    
	}

	private void SetEventType()
	{
		// Exactly one of the seven groups ends up visible, chosen by nowEventType.
		paymentEventGrp.SetActive(nowEventType == EventType.PaymentEvent);
		weekPaymentEventGrp.SetActive(nowEventType == EventType.WeekendsPaymentEvent);
		specialPaymentEventGrp.SetActive(nowEventType == EventType.HolydayPaymentEvent);
		oneDayEventGrp.SetActive(nowEventType == EventType.OneDayEvent);
		shopItemPackageEventGrp.SetActive(nowEventType == EventType.ShopItemPackageEvent);
		returnUserRewardGrp.SetActive(nowEventType == EventType.ReturnUserReward);
		collectTypeEventGrp.SetActive(nowEventType == EventType.CollectTypeEvent);
		
		// Each case fills its group from eventJoinAck and sets the notice text key for that tab.
		switch (nowEventType)
		{
			case EventType.PaymentEvent:
				paymentEventGrp.Init(eventJoinAck.items, PAYMENT_EVENT_GROUP_TYPE.ORDINARY_TIMES);
				nodes["LBNotice"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_8");
				break;
			case EventType.WeekendsPaymentEvent:
				weekPaymentEventGrp.Init(eventJoinAck.items, PAYMENT_EVENT_GROUP_TYPE.WEEKENDS);
				nodes["LBNotice"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_8");
				break;
			case EventType.HolydayPaymentEvent:
				specialPaymentEventGrp.Init(eventJoinAck.items, PAYMENT_EVENT_GROUP_TYPE.HOLIDAY);
				nodes["LBNotice"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_8");
				break;
			case EventType.OneDayEvent:
				oneDayEventGrp.Init(eventJoinAck.attend);
				nodes["LBNotice"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_12");
				break;
			case EventType.ShopItemPackageEvent:
				shopItemPackageEventGrp.Init(eventShopItemPackage.ProductID);
				nodes["LBNotice"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_35");
				break;
			case EventType.ReturnUserReward:
				ACCOUNT_STATE accountState = Global.Data.User.GetAccountState();
				returnUserRewardGrp.Init(eventJoinAck.accountStateRewardKarma, accountState);
				// An account state other than these three leaves the previous notice text in
				// place.
				if (accountState == ACCOUNT_STATE.NORMAL)
				{
					nodes["LBNotice"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_51");
				}
				else if (accountState == ACCOUNT_STATE.NEW_USER)
				{
					nodes["LBNotice"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_47");
				}
				else if (accountState == ACCOUNT_STATE.RETURN_USER)
				{
					nodes["LBNotice"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_32");
				}
				break;
			case EventType.CollectTypeEvent:
				collectTypeEventGrp.Init(eventJoinAck.alphabetEvent);
				nodes["LBNotice"].Label.text = Global.Manager.UI.Util.UIText("UI_APB_NOTICE");
				break;
		}
	}

	private IEnumerator EventTimer()
	{
		while (true)
		{
			// The wait comes first, so the first check happens one second after the coroutine
			// starts.
			yield return new WaitForSeconds(1f);

			try
			{
				// 종료일자 지났는지 체크
				if (paymentEventEndTime > 0)
				{
					// This is the plain difference between the end time and Secs(). For example,
					// an end of 1000 and a now of 1001 gives -1, which triggers the refresh.
					long leftMinute = paymentEventEndTime - Global.Utils.Secs();
					if (leftMinute < 0)
					{
						// 새로고침
						paymentEventEndTime = 0;
						// The end time is zeroed before SetData, which sets it again if a payment
						// event is still listed. Otherwise the refresh would repeat every second.
						SetData();
					}
				}

				// 출석체크 이벤트 갱신
				if (eventJoinAck != null &&
				    eventJoinAck.attend.isReward == 1)
				{
					// The timer refetches only while the attendance reward flag is 1 and the local
					// date differs from attendDay.
					DateTime nowTime = Global.Utils.ToLocalTime();
					if (nowTime.Year != attendDay.Year ||
					    nowTime.Month != attendDay.Month ||
					    nowTime.Day != attendDay.Day)
					{
						attendDay = Global.Utils.ToLocalTime();
						EventJoinGet();
					}
				}
			}
			catch (Exception e)
			{
				// Exceptions are logged inside the loop so one failure does not stop the timer.
				AppLogger.OnException(e);
			}
		}
	}

	/// <summary>
	/// Unity calls this every frame, and it forwards the call to the attendance group while that
	/// group exists.
	/// </summary>
	private void Update()
	{
		if (oneDayEventGrp != null)
		{
			oneDayEventGrp.Update();
		}
	}

	/// <summary>
	/// This is set as shopItemPackageEventGrp.listInit. It rebuilds the tabs and redraws the
	/// current group from the cached reply without asking the server again.
	/// </summary>
	private void ShopItemPackageEventInit()
	{
		SetEventList();
		SetEventType();
	}
	
	/// <summary>
	/// 히토노카 팝업에서 이벤트를 못 얻었을 경우 혹은 이벤트가 끝났을 경우 다시 셋팅해주기 위함.
	/// </summary>
	public void RefreshShopItemPackage()
	{
		// Re-reads the package and updates only its own tab. When no package is left, it switches
		// to the OneDayEvent tab, and that switch happens even if a different tab was open.
		eventShopItemPackage = EventUtil.GetSpecialPackageItem();
		
		foreach (EventListItem eventListItem in eventItems)
		{
			if (eventListItem.EventType == EventType.ShopItemPackageEvent)
			{
				if (eventShopItemPackage.ByteBuffer != null)
				{
					eventListItem.SetActive(true);
					eventListItem.Init(EventType.ShopItemPackageEvent, eventShopItemPackage.ProductID);
					eventListItem.SetClickEvent(OnClickEventListItem);
				}
				else
				{
					eventListItem.SetActive(false);
				}
			}
		}
		
		UIGrid uiGrid = nodes["GOEventBtnGrid"].GameObject.GetComponent<UIGrid>();
		if (uiGrid)
		{
			uiGrid.Reposition();
		}
		
		if (eventShopItemPackage.ByteBuffer != null)
		{
			shopItemPackageEventGrp.Init(eventShopItemPackage.ProductID);
		}
		else
		{
			// If OneDayEvent is already the open tab, OnClickEventListItem returns early and
			// nothing is redrawn.
			OnClickEventListItem(EventType.OneDayEvent);
		}
	}

	public void RefreshPanel(string karma_value)
	{
		// Repeats Init's per-opening steps without rebuilding the groups, and keeps the karma
		// value for a single later read.
		returnUserRewardKarmaValue = karma_value;
		paymentEventEndTime = 0;
		attendDay = Global.Utils.ToLocalTime();

		EventJoinGet();

		Global.Manager.UI.Panel.CoroutineManager.Add("Event_Timer", EventTimer());
	}

	public string GetReturnUserRewardKarmaValue()
	{
		// The value is cleared on read, so a second call returns an empty string until
		// RefreshPanel runs again.
		string value = returnUserRewardKarmaValue;
		returnUserRewardKarmaValue = string.Empty;
		return value;
	}
}
