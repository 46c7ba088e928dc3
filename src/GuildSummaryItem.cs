/*
 * Fills one row of a guild member summary from a Guild.Join record: rank, level, nickname, grade
 * text, highest stage and three candy counts. Init stores the record and writes every label. A
 * user summary request by nickname can then open the guild user info panel with both the record
 * and the server reply.
 */
using System.Collections.Generic;
using App.Net;
using Core.Utils;
using Table;
using UnityEngine;

public class GuildSummaryItem : MonoBehaviour
{
    Dictionary<string, App.UI.UnityNode> nodes;

    private Guild.Join item;

    public void Init(Guild.Join item)
    {
        // The child lookup is built once per component and reused on later Init calls.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
        }

        this.item = item;

        SetData();
    }

    private void SetData()
    {
        SetRankData();
        SetLevel();
        SetName();
        SetGrade();
        SetMaxStage();
        SetCandy();
    }

    private void SetRankData()
    {
        nodes["GORank"].Label.text = item.rank.ToString();
    }

    private void SetLevel()
    {
        nodes["LBLevel"].Label.text = item.partyLv.ToString();
    }

    private void SetName()
    {
        nodes["LBName"].Label.text = item.nick;
    }

    private void SetGrade()
    {
        // A grade outside the four handled values leaves the label empty.
        string gradetxt = string.Empty;

        switch ((App.Enum.GUILD_MEM_GRD)item.grade)
        {
            case App.Enum.GUILD_MEM_GRD.MASTER:
                gradetxt += Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_018"].Text;
                break;
            case App.Enum.GUILD_MEM_GRD.ADMIN:
                gradetxt += Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_019"].Text;
                break;
            case App.Enum.GUILD_MEM_GRD.ELITE:
                gradetxt += Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_020"].Text;
                break;
            case App.Enum.GUILD_MEM_GRD.NORMAL:
                gradetxt += Singleton<Table.Manager>.Inst.Reader.UIText["UI_GUILD_021"].Text;
                break;
        }

        nodes["LBGrade"].Label.text = gradetxt;
    }

    private void SetMaxStage()
    {
        nodes["LBMaxStage"].Label.text = item.maxLv.ToString();
    }

    private void SetCandy()
    {
        StringMap<int> candy = item.candy;
        // Each label shows the count stored under its key, or "0" when the member has no entry for
        // that key.
        nodes["LBCandy_1"].Label.text = candy.ContainsKey(7030L) ? candy[7030L].ToString() : "0";
        nodes["LBCandy_2"].Label.text = candy.ContainsKey(7020L) ? candy[7020L].ToString() : "0";
        nodes["LBCandy_3"].Label.text = candy.ContainsKey(7010L) ? candy[7010L].ToString() : "0";
    }

    void CallUserInfoDetail()
    {
        UserSummary.Req req = new UserSummary.Req();
        req.nick = item.nick;
        // The reply goes to OnRecv, which passes the stored item to the info panel.
        Singleton<ApiTrans>.Inst.PushSync(req, OnRecv);
    }

    private void OnRecv(string result, string reply, ReqBase req)
    {
        // On failure, the result string is looked up as a UI text key and shown in a popup.
        if (result != "success")
        {
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
            return;
        }

        UserSummary.Ack ack = Core.Utils.NJson.Decode<UserSummary.Ack>(reply);
        // Opens the panel in VIEW mode with both the member record and the decoded summary.
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.GUILD_USER_INFO_PANEL, GuildUserInfoPanel.VIEW_TYPE.VIEW, item, ack);
    }
}
