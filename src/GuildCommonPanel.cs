/*
 * Shows a guild confirmation dialog in one of two modes. Init caches the child nodes once and
 * calls SetData. SetData fills the title, description and confirm label from UI text keys, and
 * points the confirm button either at closing the dialog (JOIN) or at a withdraw request
 * (WITHDRAW). RecvWithdraw handles the withdraw reply: on success it closes the guild panel and
 * this dialog, otherwise it shows an error popup.
 */
using System.Collections.Generic;
using UnityEngine;
using App.UI;
using Core.Utils;
using static Global;
using Table;

public class GuildCommonPanel : TSBasePanel
{
    public enum PANEL_TYPE
    {
        JOIN,
        WITHDRAW
    }

    Dictionary<string, UnityNode> nodes;
    long gid;

    public GuildCommonPanel() { }

    /// <summary>
    /// Node lookup and close-button wiring happen only on the first Init, since the panel object is
    /// reused. data[0] must be a PANEL_TYPE and data[1] a boxed long, or the casts throw.
    /// </summary>
    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (null == nodes)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            SetEvent();
        }

        gid = (long)data[1];
        SetData((PANEL_TYPE)data[0]);
    }

    public void SetData(PANEL_TYPE type)
    {
        switch (type)
        {
            case PANEL_TYPE.JOIN:
                SetTitle("UI_GUILD_005");
                SetDesc("UI_GUILD_056");
                SetBtn("UI_ETC_011");
                // The confirm handler is reassigned on every SetData call, so a reused dialog
                // never keeps the previous mode's action.
                UIEventListener.Get(nodes["GOConfrimBtn"].GameObject).onClick = ClickCloseBtn;
                break;
            case PANEL_TYPE.WITHDRAW:
                SetTitle("UI_GUILD_057");
                SetDesc("UI_GUILD_058");
                SetBtn("UI_GUILD_011");
                UIEventListener.Get(nodes["GOConfrimBtn"].GameObject).onClick = ClickWithdrawBtn;
                break;
        }
    }

    void SetTitle(string code)
    {
        nodes["LBTitle"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText[code].Text;
    }

    void SetDesc(string code)
    {
        nodes["LBDesc"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText[code].Text;
    }

    void SetBtn(string code)
    {
        nodes["LBConfirmBtn"].Label.text = Singleton<Table.Manager>.Inst.Reader.UIText[code].Text;
    }

    void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
    }

    void ClickWithdrawBtn(GameObject go)
    {
        Global.Data.Guild.Out(RecvWithdraw);
    }

    void RecvWithdraw(System.Exception error, App.Net.AckBase req)
    {
        try
        {
            // Rethrowing sends a network error into the catch below, which shows a popup that uses
            // the exception message as a UI text key.
            if (null != error)
                throw error;

            GameObject ui = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.GUILD_PANEL);
            TSBasePanel panel = ui.GetComponent<TSBasePanel>();
            panel.EndPanel();
            Global.Manager.UI.Panel.ResetChating(false);
            GameObject mainui = Global.Manager.UI.Panel.GetPanelEnabled(App.Enum.UI_PANEL.MAIN_PANEL);
            if (null != mainui)
                mainui.GetComponent<MainPanel>().SetGuildGiftInfo();
            EndPanel();
        }
        catch (System.Exception e)
        {
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL,
                Global.Manager.UI.Util.UIText("UI_ETC_140"),
                Global.Manager.UI.Util.UIText(e.Message));
        }
    }
}
