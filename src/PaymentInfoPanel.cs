/*
 * Popup that shows payment help text and steps through a list of text keys with a next button,
 * wrapping back to the first key. Since the list holds one key, the next button shows the same
 * text again.
 */
using App.Net;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 결제 설명 팝업창
/// </summary>
public class PaymentInfoPanel : TSBasePanel
{
    private Dictionary<string, App.UI.UnityNode> nodes = null;

    /// <summary>
    /// Index into transDesc. Init does not reset it, so a reopened panel shows the last page that
    /// was shown.
    /// </summary>
    int transInfoDesc = 0;
    List<string> transDesc = new List<string> { "UI_Event_9" };

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);
        if (null == nodes)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(this.transform);

        }

        SetData();
        // Runs on every Init, and clearing each list first keeps one handler per button.
        SetClickEvent();
    }

    private void SetData()
    {
        SetTransDesc();
    }

    public void NextDesc()
    {
        // Pre-increment, then wrap: with one key the index goes back to 0 each time.
        if (++this.transInfoDesc >= this.transDesc.Count)
        {
            this.transInfoDesc = 0;
        }

        SetTransDesc();
    }

    private void SetTransDesc()
    {
        string key = transDesc[transInfoDesc];
        string text = Global.Manager.UI.Util.UIText(key);

        nodes["LBInfoContent"].Label.text = text;
    }

    private void SetClickEvent()
    {
        this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);

        this.nodes["GOInfoContentNextBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(this.nodes["GOInfoContentNextBtnGrp"].GameObject.GetComponent<UIButton>().onClick, NextDesc);
    }

    private void OnClickCloseBtn()
    {
        this.EndPanel();
    }

}
