/*
 * Panel with close and withdraw buttons whose click handlers are wired once, on the first Init.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core.Utils;
using Core.BigInt;
using App;
using App.UI;
using static App.Data.Guild;
using App.Enum;
using App.Net;
using Enum = App.Enum;




public class GuildWithdrawPanel : TSBasePanel
{
    Dictionary<string, UnityNode> nodes = null;



    /// <summary>
    /// Unlike the user info panel, base.Init runs before the node lookup; nodes still being null
    /// marks the first call.
    /// </summary>
    public override void Init(Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            SetEvent();
        }
    }


    void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
        UIEventListener.Get(nodes["GOWithdrawBtn"].GameObject).onClick = ClickWithdrawBtn;
    }


    void ClickWithdrawBtn(GameObject go)
    {

    }
}
