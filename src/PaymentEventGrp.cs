using System;
using System.Collections.Generic;
using App.UI;
using App.Enum;
using Core.Utils;
using UnityEngine;

/// <summary>
/// Shows one purchase-event group (regular, weekend or holiday) as a scrolling list ordered
/// running, then not yet joined, then ended, with a banner, period, highest purchase count and
/// price note.
/// </summary>
public class PaymentEventGrp
{
  // 참조 노드
  Dictionary<string, UnityNode> nodes = null;
  GameObject gameObject;

  // 결제 이벤트 정보
  PAYMENT_EVENT_GROUP_TYPE eventGroup = PAYMENT_EVENT_GROUP_TYPE.ORDINARY_TIMES;
  List<App.Net.EventJoin.Item> eventJoinItems;
  List<App.Net.EventItem> events;

  // 리스트 설정
  List<GameObject> prefabPool;
  EFUIWrapContent eventGrid;

  public PaymentEventGrp(GameObject go)
  {
    gameObject = go;

    // 참조 설정
    if (nodes == null)
    {
      nodes = Global.Manager.UI.Util.GetAllChild(go.transform);
      eventGrid = nodes["GORewardGrid"].GameObject.GetComponent<EFUIWrapContent>();
      prefabPool = new List<GameObject>();
    }
  }

  /// <summary>
  /// 결제 이벤트 정보 초기화 함수
  /// </summary>
  /// <param name="eventJoinItems"></param>
  /// <param name="eventGroup"></param>
  public void Init(List<App.Net.EventJoin.Item> eventJoinItems, PAYMENT_EVENT_GROUP_TYPE eventGroup)
  {
    try
    {
      this.eventJoinItems = eventJoinItems;
      this.eventGroup = eventGroup;

      // 해당 결제 그룹에 이벤트가 없으면 결제 이벤트 그룹 오브젝트 비활성화
      if (Global.Info.Events.GetIAPEvent(1) == null || Global.Info.Events.GetIAPEvent((int)eventGroup).Count <= 0)
      {
        gameObject.SetActive(false);
        return;
      }

      gameObject.SetActive(true);
      SetClickEvent();
      ListSetting();
      SetTitle();
      SetPaymentList();
    }
    catch (System.Exception)
    {
    }
  }

  /// <summary>
  /// 결제 이벤트 그룹 오브젝트 표시 여부 설정
  /// </summary>
  /// <param name="isActive"></param>
  public void SetActive(bool isActive)
  {
    this.gameObject.SetActive(isActive);
  }

  void SetClickEvent()
  {
    // Event 설정 전 모든 이벤트 제거
    nodes["GOInfoBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
    // 정보 버튼
    EventDelegate.Add(nodes["GOInfoBtnGrp"].GameObject.GetComponent<UIButton>().onClick,
      new EventDelegate.Callback(OnClickInfoBtn));
  }

  /// <summary>
  /// 이벤트 목록 정렬 (진행중 -> 종료일 짧은순, 진행전 -> 시작일 짧은순, 종료 -> 시작일 짧은순)
  /// </summary>
  /// <returns></returns>
  private bool ListSetting()
  {
    List<App.Net.EventItem> tempList = Global.Info.Events.GetIAPEvent((int)eventGroup);
    // Sorts the returned list in place, ascending by value.
    tempList.Sort(CompareOrder); // 종료일 기준으로 정렬
    if (events == null)
    {
      events = new List<App.Net.EventItem>();
    }
    events.Clear();

    // Three passes set the order. Events joined with state 0 or 1 (running, reward not yet
    // received) come first, then events with no join record, then events joined with state 2.
    for (int i = 0; i < tempList.Count; i++)
    {
      for (int j = 0; j < eventJoinItems.Count; j++)
      {
        // 진행중인 이벤트 추가 (값으로 종료일 기준 정렬 된 상태)
        if (tempList[i].idx == eventJoinItems[j].idx)
        {
          if (eventJoinItems[j].state == 0 || eventJoinItems[j].state == 1)
          {
            events.Add(tempList[i]);
            break;
          }
        }
      }
    }

    for (int k = 0; k < tempList.Count; k++)
    {
      bool check = false;
      for (int l = 0; l < eventJoinItems.Count; l++)
      {
        if (tempList[k].idx == eventJoinItems[l].idx)
        {
          check = true;
          break;
        }
      }
      // 진행 전 이벤트 추가 (리스트 기본 값으로 시작일 기준 정렬 된 상태)
      if (!check)
      {
        events.Add(tempList[k]);
      }
    }

    for (int m = 0; m < tempList.Count; m++)
    {
      for (int n = 0; n < eventJoinItems.Count; n++)
      {
        // 종료된 이벤트 추가 (값으로 시작일 기준 정렬 된 상태)
        if (tempList[m].idx == eventJoinItems[n].idx)
        {
          if (eventJoinItems[n].state == 2)
          {
            events.Add(tempList[m]);
            break;
          }
        }
      }
    }

    return true;
  }

  void SetTitle()
  {
    App.Net.EventItem sameBuyEvent = null;

    if (events.Count > 0)
    {
      // The period shown is taken from the last entry in the ordered list.
      sameBuyEvent = events[events.Count - 1];
    }

    // 이벤트 타입 (일반, 주말, 명절)
    switch (eventGroup)
    {
      case PAYMENT_EVENT_GROUP_TYPE.ORDINARY_TIMES:
      default:
        nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_2");
        nodes["SPEventBanner"].Sprite.spriteName = "event_banner_001";
        break;
      case PAYMENT_EVENT_GROUP_TYPE.WEEKENDS:
        nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_52");
        nodes["SPEventBanner"].Sprite.spriteName = "event_banner_002";
        break;
      case PAYMENT_EVENT_GROUP_TYPE.HOLIDAY:
        nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_53");
        nodes["SPEventBanner"].Sprite.spriteName = "event_banner_003";
        break;
    }

    // Stays 0 when no join record matches this group. For join values 3, 12 and 7 the label shows
    // "12".
    long maxValue = 0;
    List<App.Net.EventItem> sameEvents = Global.Info.Events.GetIAPEvent((int)eventGroup);
    for (int i = 0; i < sameEvents.Count; i++)
    {
      for (int j = 0; j < eventJoinItems.Count; j++)
      {
        if (sameEvents[i].idx == eventJoinItems[j].idx)
        {
          maxValue = Math.Max(maxValue, eventJoinItems[j].value);
        }
      }
    }

    // 기간 (start ~ end)
    if (sameBuyEvent != null)
    {
      DateTime beginTime = Global.Utils.ToLocalTime(sameBuyEvent.begin);
      DateTime endTime = Global.Utils.ToLocalTime(sameBuyEvent.end);
      nodes["LBEventDate"].Label.text = beginTime.ToString("yyyy-MM-dd HH:mm") + " ~ " + endTime.ToString("yyyy-MM-dd HH:mm");
    }

    // 현재 결제 횟수 (10,000,000)
    nodes["LBPaymentCnt"].Label.text = maxValue.ToString("n0");

    // 우측 상단 (1000원당 카르마 보상)
    string description = Global.Manager.UI.Util.UIText("UI_Event_5");
    // Falls back to "1000" when the store has no metadata for the product. Otherwise the localized
    // price fills {0} in UI_Event_5.
    string getPrice = "1000";
    if (Platform.IAPBase.Meta.ContainsKey("ddd_product_0086"))
    {
      Platform.IAPBase.IAPDesc iapDesc = Platform.IAPBase.Meta["ddd_product_0086"];
      getPrice = iapDesc.localizedPrice.ToString();
    }
    description = string.Format(description, getPrice);
    nodes["LBNotice"].Label.text = description;
  }

  void SetPaymentList()
  {
    // Hides every pooled item first. OnInitializeItem turns on only the ones that map to an event.
    for (int i = 0; i < prefabPool.Count; i++)
    {
      prefabPool[i].SetActive(false);
    }

    // 한 번만 프리팹 생성
    if (prefabPool.Count < 1)
    {
      // Four item objects are made on the first call only. Slots past the event count start empty,
      // and later calls reuse the pool through the wrap content.
      for (int j = 0; j < 4; j++)
      {
        if (events.Count <= j)
        {
          AllcateIcon(null);
        }
        else
        {
          AllcateIcon(events[j]);
        }
      }
    }

    // 아이템 List 형식에 맞게 재설정
    eventGrid.onInitializeItem = OnInitializeItem;

    SortList();
  }

  void SortList()
  {
    // 아이템 List 형식에 맞게 재설정
    eventGrid.SetMinMaxIndex(events.Count);
    eventGrid.ResetClipping();
    eventGrid.SortBasedOnScrollMovement();
  }

  void AllcateIcon(App.Net.EventItem eventItem)
  {
    GameObject iconObj = Global.Manager.Resource.LoadUiResource("UI/Event/PaymentEventItem", true);

    Global.Manager.UI.Util.SetChild(nodes["GORewardGrid"].GameObject, iconObj, -1);
    PaymentEventItem eventInfo = iconObj.GetComponent<PaymentEventItem>();

    if (eventItem == null)
    {
      eventInfo.Init();
    }
    else
    {
      // A default join record stands in for an event the player has not joined.
      App.Net.EventJoin.Item eventJoinInfo = new App.Net.EventJoin.Item();

      for (int i = 0; i < eventJoinItems.Count; i++)
      {
        if (eventJoinItems[i].idx == eventItem.idx)
        {
          eventJoinInfo = eventJoinItems[i];
          break;
        }
      }

      eventInfo.Init(eventItem, eventJoinInfo, eventGroup);
    }
    prefabPool.Add(iconObj);
  }

  // 그리드 아이템정보 설정 함수
  void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
  {
    // A negative realIndex passes this check and is mirrored by Mathf.Abs, so -2 reads events[2].
    if (events.Count > Mathf.Abs(realIndex))
    {
      App.Net.EventItem eventItem = events[Mathf.Abs(realIndex)];
      PaymentEventItem paymentEventInfo = go.GetComponent<PaymentEventItem>();
      App.Net.EventJoin.Item eventJoinItem = new App.Net.EventJoin.Item();

      for (int i = 0; i < eventJoinItems.Count; i++)
      {
        if (eventJoinItems[i].idx == eventItem.idx)
        {
          eventJoinItem = eventJoinItems[i];
          break;
        }
      }

      paymentEventInfo.Init(eventItem, eventJoinItem, eventGroup);

      // Names the object after the event idx.
      go.name = eventItem.idx.ToString();
      go.SetActive(true);
    }
    else
    {
      go.SetActive(false);
    }
  }

  /// <summary>
  /// 이벤트 정보 버튼 클릭 함수
  /// </summary>
  void OnClickInfoBtn()
  {
    // 이벤트 정보 팝업 열기
    Global.Manager.UI.Panel.ShowPanel(UI_PANEL.EVENT_PAYMENT_INFO_PANEL);
  }

  /// <summary>
  /// 시작일/종료일 기준 정렬 함수 종료일 기준 정렬 함수
  /// </summary>
  /// <param name="x"></param>
  /// <param name="y"></param>
  /// <returns></returns>
  public int CompareOrder(App.Net.EventItem x, App.Net.EventItem y)
  {
    // value는 시작일이나 종료일임
    if (x.value < y.value)
    {
      return -1;
    }
    else
    {
      return 1;
    }
  }
}
