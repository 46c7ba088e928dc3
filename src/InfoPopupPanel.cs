/*
 * Shows a popup whose title and main text come from localization keys passed as the first two
 * panel data entries. The close and withdraw buttons both close the panel through ClickCloseBtn.
 */
using App.UI;
using System.Collections.Generic;
using UnityEngine;
using App.Enum;
using TBL.Data;

public class InfoPopupPanel : TSBasePanel
{
    private Dictionary<string, UnityNode> nodes;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (nodes == null)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(this.mainPanel.transform);
        }

        // Both entries are cast directly, so data must hold at least two strings.
        var title = (string)data[0];
        var mainDesc = (string)data[1];

        this.SetData(title, mainDesc);
        this.SetEvent();
    }

    private void SetData(string title, string mainDesc)
    {
        nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText(title);
        nodes["LBMainDesc"].Label.text = Global.Manager.UI.Util.UIText(mainDesc);
    }

    private void SetEvent()
    {
        // SetEvent runs on every Init, and clearing each onClick first keeps the close handler
        // from being added twice.
        nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(OnClickCloseBtn));
        nodes["GOWithdrawBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOWithdrawBtn"].GameObject.GetComponent<UIButton>().onClick, new EventDelegate.Callback(OnClickCloseBtn));
    }

    private void OnClickCloseBtn()
    {
        this.ClickCloseBtn(null);
    }
}
