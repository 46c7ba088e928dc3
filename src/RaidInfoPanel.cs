/*
 * Shows raid help text that pages through four localized keys with a next button, wrapping back to
 * the first page. Init builds the node lookup once, then shows the current page and rebinds the
 * next and close buttons.
 */
using System.Collections.Generic;
using App.UI;
using Core.Utils;
using UnityEngine;
using Table;
using UnityEngine.Serialization;

public class RaidInfoPanel : TSBasePanel
{
    private Dictionary<string, App.UI.UnityNode> nodes;

    /// <summary>
    /// Current page index into transDesc; Init does not reset it, so it carries over between Init
    /// calls on the same instance.
    /// </summary>
    private int transInfoDesc = 0;
    private List<string> transDesc = new List<string>() { "UI_RAID_31", "UI_RAID_32", "UI_RAID_33", "UI_RAID_34" };
    public RaidInfoPanel()
    {
    }

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (this.nodes == null)
        {
            this.nodes = Global.Manager.UI.Util.GetAllChild(transform);
        }

        SetData();
        SetClickEvent();
    }

    private void SetData()
    {
        SetTransDesc();
    }

    public void NextDesc()
    {
        this.transInfoDesc += 1;

        // Wraps to the first page after the last one, for example index 3 becomes 4 and then 0.
        if (transInfoDesc >= this.transDesc.Count)
            this.transInfoDesc = 0;

        SetTransDesc();
    }

    private void SetTransDesc()
    {
        var tableKey = this.transDesc[transInfoDesc];
        var desc = Global.Manager.UI.Util.UIText(tableKey);
        // Only this page holds a format placeholder, and it is filled from the CONST table entry
        // "Raid_Char_Enter_Time".
        if (tableKey == "UI_RAID_32")
        {
            desc = string.Format(desc, Singleton<Table.Manager>.Inst.Reader.CONST["Raid_Char_Enter_Time"].Value);
        }
        this.nodes["LBInfoContent"].Label.text = desc;
    }

    private void SetRaidTokenInfo()
    {
        this.nodes["LBAddTicket"].Label.text = "2";
        this.nodes["LBPvPTicketTimer"].Label.text = "12:00";
    }

    private void SetClickEvent()
    {
        // Both buttons are cleared before their handlers are added so that repeated Init calls
        // register each handler only once.
        this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(this.nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);

        this.nodes["GOInfoContentNextBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(this.nodes["GOInfoContentNextBtnGrp"].GameObject.GetComponent<UIButton>().onClick, NextDesc);
    }

    private void OnClickCloseBtn()
    {
        EndPanel();
    }
}
