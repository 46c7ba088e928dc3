/*
 * Queues system messages and shows them one at a time, each for the Event_Notify_LifeTime
 * constant, and ends the panel once the queue is empty. Init appends a type with an optional int
 * parameter and shows it only if it is the sole queued entry. Update counts the timer down, and
 * ChangeNextMessage drops the head entry and shows the next. The head of popupList is always the
 * message on screen.
 */
using System.Collections.Generic;
using UnityEngine;
using App.Enum;
using App.UI;
using Core.Utils;
using TBL.Data;

public class SystemPopupPanel : TSBasePanel
{
    public struct SystemPopup
    {
        public SYSTEMPOPUP_TYPE popupType;
        public int param;
    }

    #region - Variable -
    public GameObject RootPanel;
    public UILabel SystemMsgLable;
    public GameObject EventIcon;

    private float SystemPopupDeltaTiem = 0.0f;
    private List<SystemPopup> popupList = null;
    #endregion

    #region - Override Func -
    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if(popupList == null)
        {
            popupList = new List<SystemPopup>();
        }


		gameObject.SetActive(true);
        // The timer restarts on every Init, so queuing a new entry extends the display time of the
        // current one.
        SystemPopupDeltaTiem = Singleton<Table.Manager>.Inst.Reader.CONST["Event_Notify_LifeTime"].Value;
        EventIcon.SetActive(false);

        // Init with no data queues nothing; with an empty queue it zeroes the timer so Update
        // never advances.
        if (data.Length == 0)
        {
            if (popupList.Count == 0)
            {
                SystemPopupDeltaTiem = 0.0f;
            }
            return;
        }

        SYSTEMPOPUP_TYPE popupType = (SYSTEMPOPUP_TYPE)data[0];

        if (data.Length == 2)
        {
            int param = (int)data[1];
            InsertSystemPopup(popupType, param);
            // Only a newly queued sole entry is shown now; later entries wait for
            // ChangeNextMessage.
            if (popupList.Count == 1)
            {
                SetLable(popupType, param);
            }
        }
        else
        {
            InsertSystemPopup(popupType, 0);
            if (popupList.Count == 1)
            {
                SetLable(popupType, 0);
            }
        }
    }
    #endregion

    #region -InsertSystemPopup-
    public void InsertSystemPopup(SYSTEMPOPUP_TYPE popupType, int param = 0)
    {
        SystemPopup popup; ;
        popup = new SystemPopup();
        popup.popupType = popupType;
        popup.param = param;

        popupList.Add(popup);
    }
    #endregion

    #region - Update
    void Update()
    {
        // A timer at 0 means idle; crossing from positive to 0 or below advances the queue once.
        if (SystemPopupDeltaTiem > 0.0f)
        {
            SystemPopupDeltaTiem -= Time.deltaTime;

            if (SystemPopupDeltaTiem <= 0.0f)
            {
                ChangeNextMessage();
            }
        }
    }

    /// <summary>
    /// Requires a nonempty list, since it removes the head first.
    /// </summary>
    void ChangeNextMessage()
    {
        popupList.RemoveAt(0);

        if (popupList.Count <= 0)
        {
            SystemPopupDeltaTiem = 0.0f;
            EndPanel();

            return;
        }

        SystemPopupDeltaTiem = Singleton<Table.Manager>.Inst.Reader.CONST["Event_Notify_LifeTime"].Value;

        SetLable(popupList[0].popupType, popupList[0].param);
    }
    #endregion

    #region -Set Lable-
    void SetLable(SYSTEMPOPUP_TYPE type, int param = 0)
    {
        string msg = string.Empty; ;
        mainPanel.SetActive(true);
        switch (type)
        {
            // RECONNECT and CHECKINGSERVER read the same UI text; only CHECKINGSERVER formats it
            // with param.
            case SYSTEMPOPUP_TYPE.RECONNECT:
                msg = Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_205"].Text;
                break;
            case SYSTEMPOPUP_TYPE.CHECKINGSERVER:
                msg = string.Format(Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_205"].Text, param);
                break;
            case SYSTEMPOPUP_TYPE.EVENTNOTICE:
                // The icon stays on for later messages until the next Init hides it.
                EventIcon.SetActive(true);
                if (!Singleton<Table.Manager>.Inst.Reader.Event.ContainsKey(param))
                {
                    // An event id missing from the table is skipped at once by advancing to the
                    // next entry, recursively.
                    ChangeNextMessage();
                    return;
                }

                msg = Singleton<Table.Manager>.Inst.Reader.Event[param].IngameNotify;
                break;
            case SYSTEMPOPUP_TYPE.MIMIC_NOTIFY:
                // Mimic entries hide this panel's content and open the mimic popup; the label gets
                // an empty string, but the timer still runs.
                mainPanel.SetActive(false);
                SetMimicEventPopup();
                break;
            case SYSTEMPOPUP_TYPE.MIMIC_REWARD:
                mainPanel.SetActive(false);
                SetMimicEventPopup();
                break;
        }

        // The label reference may be unassigned in the scene, so it is checked before writing.
        if (SystemMsgLable)
        {
            SystemMsgLable.text = msg;
        }
    }

    void SetMimicEventPopup()
    {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.MIMICEVENT_POPUP_PANEL);
    }
    #endregion
}
