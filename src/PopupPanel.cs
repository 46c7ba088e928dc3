/*
 * Shows a title, a message and the user's Uid, and wires the single alert button either to close
 * the panel or to run the Action passed as data[2]. Init resets isClick and stops any pending
 * auto-action coroutine, so a reused panel starts fresh. isClick then lets the action run at most
 * once per Init, whether from a click or from the 60-second timer.
 */
using App;
using App.UI;
using UnityEngine;
using Core.Utils;
using System;
using System.Collections.Generic;
using System.Collections;

public class PopupPanel : TSBasePanel
{
    //--------------------------------------------------
    // UI
    //--------------------------------------------------
    // UI 맵
    private Dictionary<string, UnityNode> nodes;


    //--------------------------------------------------
    // 설정 관련
    //--------------------------------------------------
    Action action;
    bool autoAction = false;
    bool isClick;
    Coroutine autoActionRoutine;

    public PopupPanel() : base() { }

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {

        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
        }

        base.Init(panel, data);
        isClick = false;
        if (autoActionRoutine != null)
        {
            StopCoroutine(autoActionRoutine);
            autoActionRoutine = null;
        }
        // data[0] and data[1] must be strings; data[2] must be an Action and data[3] a bool when
        // present.
        SetTitle((string)data[0]);
        SetMsg((string)data[1]);
        
        action = null;
        autoAction = false;
        // 부가적인 처리가 들어옴.
        if (data.Length >= 3)
        {
            action = (Action)data[2];
        }
        if (data.Length >= 4)
        {
            autoAction = (bool)data[3];
        }
                
        SetEvent();


        // With autoAction set, the action runs after 60 seconds unless it was already clicked. It
        // needs a non-null action.
        if (autoAction)
            autoActionRoutine = StartCoroutine(CRAutoAction());
    }

    private void SetEvent()
    {
        if (action == null)
        {
            UIEventListener.Get(nodes["GOAlertBtn"].GameObject).onClick = ClickCloseBtn;
        }
        else
        {
            UIEventListener.Get(nodes["GOAlertBtn"].GameObject).onClick = ClickEvent;
        }
    }

    private void SetTitle(string title)
    {
        nodes["LBTitle"].Label.text = title;
    }

    private void SetMsg(string msg)
    {
        nodes["LBMsg"].Label.text = msg;

        // The Uid line falls back to fixed text when user data is not loaded or the Uid is null or
        // empty.
        if (!Global.Data.User.IsLoaded)
        {
            nodes["LBUid"].Label.text = "empty account data";

            return;
        }

        if(string.IsNullOrEmpty(Global.Data.User.Uid))
        {
            nodes["LBUid"].Label.text = "uid null";

            return;
        }

        nodes["LBUid"].Label.text = $"{Singleton<Table.Manager>.Inst.Reader.UIText["UI_ETC_024"].Text} {Global.Data.User.Uid}";
    }

    void ClickEvent(GameObject go)
    {
        if (isClick == true)
        {
            return;
        }

        isClick = true;
        action();
    }


    //액션이 안들어 왔을때 자동으로 리퀘스트를 보낸다 
    IEnumerator CRAutoAction()
    {
        yield return new WaitForSeconds(60);

        autoActionRoutine = null;
        // A click during the wait has already set isClick, so the action does not run a second
        // time.
        if (isClick == true)
        {
            yield break;
        }

        isClick = true;
        action();
    }
}
