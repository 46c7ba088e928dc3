/*
 * Asks whether to quit: GOQuiteBtn exits the application and GOCloseBtn just closes the panel.
 * Nodes come from the panel's own transform, and both handlers are attached on the first Init
 * only.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameQuitPanel : TSBasePanel
{
    private Dictionary<string, App.UI.UnityNode> nodes;

    public GameQuitPanel()
    {
    }

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (this.nodes == null)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(this.transform);

            SetEvent();
        }

    }
    

    private void SetEvent()
    {
        UIEventListener.Get(nodes["GOQuiteBtn"].GameObject).onClick = ClickGameQuitBtn;
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
    }

    private void ClickGameQuitBtn(GameObject go)
    {
        Application.Quit();
    }

}
