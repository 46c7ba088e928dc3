/*
 * Shows a purchase confirmation for one golden bell item. Init takes the calling GoldenBellItem
 * and the table row from data, fills the price label and wires the buttons. Buy sends a request
 * with the item ID and sets the shop panel's holdBuy; the reply refreshes the parent and closes
 * this panel, or on error clears holdBuy and shows a popup.
 */
using System.Collections.Generic;
using UnityEngine;
using TBL;
using App.Data;
using App.Enum;
using App.Manager;
using static App.Data.Guild;

public class GoldenBellBuyPanel : TSBasePanel
{
    Dictionary<string, App.UI.UnityNode> nodes = null;
    TBL.Data.CGoldenbell    item;
    GoldenBellItem          parent;

    public GoldenBellBuyPanel() : base()
    {
    }

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // Node lookup and wiring run only on the first Init; later calls reuse the cached map and
        // only replace parent and item.
        if (null == nodes)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            SetEvent(); 
        }

        parent = (GoldenBellItem)data[0];
        item = (TBL.Data.CGoldenbell)data[1];
        
        SetData();
    }

    void SetEvent()
    {
        UIEventListener.Get(nodes["GOBuyBtn"].GameObject).onClick = ClickBuyBtn;
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
    }

    void SetData()
    {
        // "n0" adds group separators and drops decimals, e.g. 12500 shows as 12,500.
        nodes["LBCost"].Label.text = item.Price.ToString("n0");
    }

    void ClickBuyBtn(GameObject go)
    {
        Global.Data.Guild.GoldenBell(item.ItemID, 2, onRecv);

        GoldenBellPanel panel = (GoldenBellPanel)Global.Manager.UI.Panel.Control[UI_PANEL.GOLDEN_BELL_SHOP_PANEL];
        panel.holdBuy = true;
    }

    private void onRecv(System.Exception error, App.Net.AckBase pAck)
    {
        try
        {
            // Rethrowing sends request errors into the same catch as local failures, so holdBuy is
            // reset either way.
            if (null != error)
                throw error;

            parent.InitGoldenbell();

            EndPanel();
        }
        catch (System.Exception e)
        {
            GoldenBellPanel panel = (GoldenBellPanel)Global.Manager.UI.Panel.Control[UI_PANEL.GOLDEN_BELL_SHOP_PANEL];
            panel.holdBuy = false;
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(e.Message));
        }
    }
}
