/*
 * The panel's only wiring is its GOQuiteBtn, which closes it. Nodes are collected from the panel's
 * own transform once, after base.Init, and the handler is attached at the same time.
 */
using UnityEngine;
using System.Collections.Generic;

public class FreeADPanel : TSBasePanel
{
    private Dictionary<string, App.UI.UnityNode> nodes;

    public FreeADPanel()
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
        UIEventListener.Get(nodes["GOQuiteBtn"].GameObject).onClick = ClickCloseBtn;
    }
    
}
