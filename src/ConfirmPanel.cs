/*
 * Shows a yes/no dialog whose title and message are localized text keys, running an optional
 * callback for each answer before closing. Arguments come positionally in data: title, message,
 * then an optional yes action, no action and a flag that selects the reversed button layout.
 */
using UnityEngine;
using System.Collections.Generic;
using App.Net;

public class ConfirmPanel : TSBasePanel
{
    private Dictionary<string, App.UI.UnityNode> nodes;
    private PlatformAuthLink.Req req;

    private System.Action actionYes;
    private System.Action actionNo;

    private bool reverseButton;
    /// <summary>
    /// Set by the first yes or no click so only one answer is processed per opening. Each Init
    /// resets it.
    /// </summary>
    private bool isClick;

    public ConfirmPanel()
    {
    }

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        if (this.nodes == null)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(this.mainPanel.transform);
            SetEvent();
        }
        base.Init(panel, data);

        // Callbacks and layout are reset on each Init so values from an earlier opening are not
        // reused when data is shorter. For example, two entries give no callbacks and the normal
        // layout.
        this.actionNo = null;
        this.actionYes = null;
        
        this.reverseButton = false;
        this.isClick = false;

        string title = (string)data[0];
        string msg = (string)data[1];

        if (data.Length > 2)
        {
            this.actionYes = (System.Action)data[2];
        }

        if (data.Length > 3)
        {
            this.actionNo = (System.Action)data[3];
        }

        if (data.Length > 4)
        {
            this.reverseButton = (bool)data[4];
        }

        SetContext(title, msg);
        SetReverseButton();
    }

    private void SetEvent()
    {
        UIEventListener.Get(nodes["GONoBtnGrp"].GameObject).onClick = ClickNoBtn;
        UIEventListener.Get(nodes["GOCloseBtnGrp"].GameObject).onClick = ClickCloseBtn;
        UIEventListener.Get(nodes["GOYesBtnGrp"].GameObject).onClick = ClickYesBtn;

        UIEventListener.Get(nodes["GONoBtnGrpReverse"].GameObject).onClick = ClickNoBtn;
        // In the reversed layout the close button acts as "no" and runs actionNo. The normal close
        // button closes without any callback.
        UIEventListener.Get(nodes["GOCloseBtnGrpReverse"].GameObject).onClick = ClickNoBtn;
        UIEventListener.Get(nodes["GOYesBtnGrpReverse"].GameObject).onClick = ClickYesBtn;
    }

    private void SetContext(string title, string msg)
    {
        nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText(title);
        nodes["LBMsg"].Label.text = Global.Manager.UI.Util.UIText(msg);
    }

    private void SetReverseButton()
    {
        nodes["GOBtnGrpReverse"].GameObject.SetActive(this.reverseButton);
        nodes["GOBtnGrp"].GameObject.SetActive(!this.reverseButton);
    }

    private void ClickYesBtn(GameObject go)
    {
        if(this.isClick)
        {
            return;
        }

        this.isClick = true;

        if(this.actionYes != null)
        {
            // The callback runs before the panel is closed.
            actionYes();
        }

        this.ClickCloseBtn(go);
    }

    private void ClickNoBtn(GameObject go)
    {
        if(this.isClick)
        {
            return;
        }

        this.isClick = true;

        if(this.actionNo != null)
        {
            actionNo();
        }

        this.ClickCloseBtn(go);
    }
}
