/*
 * Wraps one tab button in the event list. The constructor caches the child nodes and binds the
 * button to OnClickItem, which passes the tab's event type to the callback stored by
 * SetClickEvent. The Init overloads set the event type and any extra data, then SetIcon picks the
 * background sprite and localized title for that type. Only the end-time overload shows a live
 * countdown, refreshed once a second by a coroutine keyed on the GameObject's instance id.
 * SetActive and GetActive act on the wrapped GameObject.
 */
using App.UI;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using App.Enum;
using System;

public class EventListItem
{
    private Dictionary<string, UnityNode> nodes;

    private GameObject parent;

    private EventPanel.EventType eventType;

    private long endTime;

    /// <summary>
    /// Read only by the ReturnUserReward case of SetIcon to choose its title; set by the
    /// ACCOUNT_STATE overload of Init.
    /// </summary>
    private ACCOUNT_STATE targetUserState = ACCOUNT_STATE.NORMAL;

    /// <summary>
    /// Reward group used to look up the capsule attendance tab icon and title; set by
    /// InitForOneDayEvent.
    /// </summary>
    private int rewardGroupIDForOneDayEvent;

    private Action<EventPanel.EventType> ClickItem;

    public EventListItem(GameObject gameObject)
    {
        this.parent = gameObject;
        nodes = Global.Manager.UI.Util.GetAllChild(this.parent.transform);
        // Clearing first leaves this item's handler as the only one on the button.
        gameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(gameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(this.OnClickItem));
    }

    public EventPanel.EventType EventType
    {
        get
        {
            return this.eventType;
        }
    }

    public void Init(EventPanel.EventType eventType)
    {
        this.eventType = eventType;
        this.SetIcon();
        this.nodes["GOTimeGrp"].GameObject.SetActive(false);
    }

    /// <summary>
    /// This is the only Init that shows a countdown. The timer key is unique to this item's GameObject,
    /// so starting it here only replaces a timer this item started before.
    /// </summary>
    public void Init(EventPanel.EventType eventType, long endTime)
    {
        this.eventType = eventType;
        this.endTime = endTime;
        this.SetIcon();
        this.nodes["GOTimeGrp"].GameObject.SetActive(true);
        // The label is filled once right away so it is correct before the first one-second tick.
        this.SetTime();

        Global.Manager.UI.Panel.CoroutineManager.Del("EventListItem_Timer" + this.parent.GetInstanceID());
        Global.Manager.UI.Panel.CoroutineManager.Add("EventListItem_Timer" + this.parent.GetInstanceID(), this.EventTimer());
    }

    public void Init(EventPanel.EventType eventType, int shop_package_idx)
    {
        this.eventType = eventType;
        this.SetIcon();
    }

    public void InitForOneDayEvent(int rewardGroupID)
    {
        this.eventType = EventPanel.EventType.OneDayEvent;
        this.rewardGroupIDForOneDayEvent = rewardGroupID;
        this.SetIcon();
        this.nodes["GOTimeGrp"].GameObject.SetActive(false);
    }

    public void Init(EventPanel.EventType eventType, ACCOUNT_STATE target_user)
    {
        this.targetUserState = target_user;
        this.eventType = eventType;
        this.SetIcon();
        this.nodes["GOTimeGrp"].GameObject.SetActive(false);
    }

    public void InitCollectTypeEvent()
    {
        this.eventType = EventPanel.EventType.CollectTypeEvent;
        this.SetIcon();
    }

    private void SetTime()
    {
        // Past end times are clamped to zero so the label never shows a negative duration.
        long secsLeft = this.endTime - Global.Utils.Secs();
        if (secsLeft < 0L)
        {
            secsLeft = 0L;
        }

        // The cast applies to secsLeft before dividing. So 90000 seconds gives 90000 / 24 / 3600 =
        // 1 day and the day-style format, while 3600 seconds gives 0 and the shorter time format.
        var day = (int)secsLeft / 24 / 3600;
        var txt = string.Empty;
        if (day > 0)
        {
            txt = Global.Manager.UI.Util.ConvertSecToTimeTypeString(secsLeft, 2);
        }
        else
        {
            txt = Global.Manager.UI.Util.ConvertSecToTimeString(secsLeft, 1);
        }

        this.nodes["LBTime"].Label.text = txt;
    }

    private IEnumerator EventTimer()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);

            // Exceptions are logged and swallowed so one failed refresh does not end the loop,
            // which itself never exits.
            try
            {
                this.SetTime();
            }
            catch (Exception e)
            {
                Core.Utils.AppLogger.OnException(e, false);
            }
        }
    }

    public void SetClickEvent(Action<EventPanel.EventType> clickEvent)
    {
        this.ClickItem = clickEvent;
    }

    public bool GetActive()
    {
        return this.parent.activeSelf;
    }

    public void SetActive(bool isActive)
    {
        this.parent.SetActive(isActive);
    }

    private void SetIcon()
    {
        // Looked up for every event type, though only the OneDayEvent case reads it.
        EventUtil.CapsuleAttendInfo capsuleAttendInfo = EventUtil.GetCapsuleAttendInfoByRewardGroupID(this.rewardGroupIDForOneDayEvent);
        switch (this.eventType)
        {
            case EventPanel.EventType.OneDayEvent:
                this.nodes["SPBG"].Sprite.spriteName = capsuleAttendInfo.capsuleAttendTabIconName;
                this.nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText(capsuleAttendInfo.capsuleAttendTabLocalizeKey);
                break;
            case EventPanel.EventType.PaymentEvent:
                this.nodes["SPBG"].Sprite.spriteName = "event_btn_001";
                this.nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_3");
                break;
            case EventPanel.EventType.WeekendsPaymentEvent:
                this.nodes["SPBG"].Sprite.spriteName = "event_btn_007";
                this.nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_52");
                break;
            case EventPanel.EventType.HolydayPaymentEvent:
                this.nodes["SPBG"].Sprite.spriteName = "event_btn_008";
                this.nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_53");
                break;
            // The title follows the user's current account state, not targetUserState.
            case EventPanel.EventType.ShopItemPackageEvent:
                var state = Global.Data.User.GetAccountState();
                if (state == ACCOUNT_STATE.NEW_USER)
                {
                    this.nodes["SPBG"].Sprite.spriteName = "event_btn_003";
                    this.nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_33");
                }
                else if (state == ACCOUNT_STATE.RETURN_USER)
                {
                    this.nodes["SPBG"].Sprite.spriteName = "event_btn_005";
                    this.nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_36");
                }
                else
                {
                    this.nodes["SPBG"].Sprite.spriteName = "event_btn_004";
                    this.nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_38");
                }
                // Hides the time group. The end-time Init still shows it afterwards, because that
                // Init runs SetIcon before turning the group on.
                this.nodes["GOTimeGrp"].GameObject.SetActive(false);
                break;
            case EventPanel.EventType.ReturnUserReward:
                // An account state outside these three leaves the title label unchanged.
                switch (this.targetUserState)
                {
                    case ACCOUNT_STATE.NORMAL:
                        this.nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_48");
                        break;
                    case ACCOUNT_STATE.NEW_USER:
                        this.nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_44");
                        break;
                    case ACCOUNT_STATE.RETURN_USER:
                        this.nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_Event_30");
                        break;
                }
                this.nodes["SPBG"].Sprite.spriteName = "event_btn_006";
                this.nodes["GOTimeGrp"].GameObject.SetActive(false);
                break;
            case EventPanel.EventType.CollectTypeEvent:
                this.nodes["SPBG"].Sprite.spriteName = "event_btn_009";
                this.nodes["LBEventTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_APB_EVENTNAME_02");
                // This type shows a fixed localized text in the time label instead of a countdown.
                this.nodes["GOTimeGrp"].GameObject.SetActive(true);
                this.nodes["LBTime"].Label.text = Global.Manager.UI.Util.UIText("UI_APB_REMAINTIME_02");
                break;
        }
    }

    private void SetDate()
    {
        // Formats the stored end time itself, not the seconds remaining.
        this.nodes["LBTime"].Label.text = Global.Manager.UI.Util.ConvertSecToTimeTypeString(this.endTime, 1);
    }

    private void OnClickItem()
    {
        // Clicks made before SetClickEvent is called are ignored.
        if (this.ClickItem != null)
        {
            this.ClickItem(this.eventType);
        }
    }
}
