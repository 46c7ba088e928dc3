/*
 * Shows a reset confirmation in one of two modes chosen by data[0]: a dungeon reward reset paid in
 * diamonds, or a clear-chain reward reset handled by DgClearChainPanel. Both modes label the grade
 * list and show a cost. The reset button gets a handler only when the reset is allowed; otherwise
 * a cover object is shown over it. A successful reward reset updates diamonds and the stored
 * dungeon, refreshes the fork panel and closes.
 */
using UnityEngine;
using System.Collections.Generic;
using Core.Utils;
using App.UI;
using Table;
using App.Net;
using Core.BigInt;
using App.Enum;
using App.Manager;
using TBL.Data;

public class DgRewardResetPanel : TSBasePanel
{
    Dictionary<string, UnityNode> nodes;
    enum PANEL_TYPE
    {
        DG_REWARD_SELECTE = 0,
        DG_CLEAR_SELECTE
    }
    private PANEL_TYPE panelType;

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if(nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
        }

        // data[0] must be a PANEL_TYPE value. Any other value leaves the panel without events or
        // data.
        panelType = (PANEL_TYPE)data[0];
        switch (panelType)
        {
            case PANEL_TYPE.DG_REWARD_SELECTE:
                {
                    SetEvent();
                    SetData();
                }
                break;
            case PANEL_TYPE.DG_CLEAR_SELECTE:
                {
                    SetEvent();
                    SetClearData();
                }
                break;
        }
    }

    void SetData()
    {
        nodes["LBDesc"].Label.text = Global.Manager.UI.Util.UIText("UI_Dungeon_036");
        SetIcon();
        SetBtn();
    }

    void SetIcon()
    {
        Transform grades = nodes["GOGradeList"].transform;
        // Labels the children in order from UI_ArmGradeName keys: the first child uses
        // "UI_ArmGradeName_001", the second "_002", each wrapped in brackets.
        for (int i = 0, max = grades.childCount; i < max; i++)
        {
            Transform item = grades.GetChild(i);
            string key = "UI_ArmGradeName_00" + (i + 1).ToString();
            item.Find("Label").GetComponent<UILabel>().text = "[" + Singleton<Table.Manager>.Inst.Reader.UIText[key].Text + "]";
        }
    }

    void SetBtn()
    {
        float cost = Global.Manager.UI.Data.Dungeon.resetRewardCost;
        nodes["LBResetCost"].Label.text = cost.ToString();

        // Compares the reset cost with the user's diamonds.
        if ((BigInteger)cost > Global.Data.User.Assets[ASSET.DIAMOND].Value)
        {
            nodes["GOCoverBtn"].GameObject.SetActive(true);
            // Clearing onClick without adding a handler leaves the button doing nothing while the
            // cover is shown.
            nodes["GOResetBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        }
        else
        {
            nodes["GOCoverBtn"].GameObject.SetActive(false);
            // The list is cleared before adding, so reopening the panel never stacks several
            // ClickResetBtn handlers.
            nodes["GOResetBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
            EventDelegate.Add(nodes["GOResetBtn"].GameObject.GetComponent<UIButton>().onClick, ClickResetBtn);
        }
    }

    void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
    }

    void ClickResetBtn()
    {
        Global.Manager.UI.Data.Dungeon.RewardReset(OnResetResp, false);
    }

    protected void OnResetResp(string result, string reply, ReqBase reqBase)
    {
        // Throws on an error result, so the state updates below run only for a successful reply.
        Singleton<ApiTrans>.Inst.IfErrorThrowException(result);
        DungeonReset.Ack reset = NJson.Decode<DungeonReset.Ack>(reply);
        if (reset.remain != null)
        {
            // The diamond balance is replaced with the remaining amount sent by the server, not
            // reduced locally.
            Global.Data.User.Assets[ASSET.DIAMOND].SetCost(reset.remain.value);

            if (reset.remain != null) {
                FirebaseLogEventUtil.LogEvent_EventSpendVirtualCurrency(reset.remain, "DungeonReset");
            }
        }
        // The server's dungeon object replaces the stored one at its own Index.
        Global.Data.User.Dungeons[reset.dungeon.Index] = reset.dungeon;

        // The fork panel's reward icon is refreshed only when that panel is active. SetResetBtn
        // below is called on the Control entry without a null check.
        var panel_fork = (DgForkPanel)Global.Manager.UI.Panel.GetActiveBasePanel( UI_PANEL.DUNGEON_FORK_PANEL);
        if( panel_fork != null )
        {
            panel_fork.UpdateForkRewardIcon();
        }

        var dgRewardResetPanel = (DgForkPanel)Global.Manager.UI.Panel.Control[UI_PANEL.DUNGEON_FORK_PANEL];
        dgRewardResetPanel.SetResetBtn();
        EndPanel();
    }

    void SetClearData()
    {
        nodes["LBDesc"].Label.text = Global.Manager.UI.Util.UIText("UI_Dungeon_037");
        SetIcon();
        SetClearBtn();
    }

    void SetClearBtn()
    {
        // The clear-chain panel is loaded only to ask it for the cost and whether a reset is
        // allowed.
        var panel = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.DUNGEON_CLEAR_CHAIN_PANEL);
        var dgRewardResetPanel = panel.GetComponent<DgClearChainPanel>();

        int cost = dgRewardResetPanel.GetRewardResetCost();
        nodes["LBResetCost"].Label.text = cost.ToString();

        if (!dgRewardResetPanel.CheckRewardReset())
        {
            nodes["GOCoverBtn"].GameObject.SetActive(true);
            nodes["GOResetBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        }
        else
        {
            nodes["GOCoverBtn"].GameObject.SetActive(false);
            nodes["GOResetBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
            EventDelegate.Add(nodes["GOResetBtn"].GameObject.GetComponent<UIButton>().onClick, ClickClearResetBtn);
        }
    }

    private void ClickClearResetBtn()
    {
        // This panel closes first, and DgClearChainPanel then carries out the reset itself.
        this.EndPanel();

        var panel = Global.Manager.UI.Panel.LoadPanel(UI_PANEL.DUNGEON_CLEAR_CHAIN_PANEL);
        var dgClearChainPanel = panel.GetComponent<DgClearChainPanel>();
        dgClearChainPanel.OnClickRewardResetBtn();
    }
}
