using System.Collections.Generic;
using UnityEngine;
using App.Enum;
using App.Net;
using Core.Utils;
using TBL.Data;

/// <summary>
/// Reward of one start-dash step: the box it gives, and, once the step is reached (data[2]), the
/// button that claims it. data[0] is the box ID and data[1] the step's table row. A claim moves the
/// map's step on, applies the rewards and shows them.
/// </summary>
public class StartDashRewardPanel : TSBasePanel
{
    private Dictionary<string, App.UI.UnityNode> nodes;
    private int boxId;
    private CStartDash dashInfo;
    private bool isReward;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
            UIEventListener.Get(nodes["GORewardBtn"].GameObject).onClick = ClickRewardBtn;
        }

        base.Init(panel, data);

        boxId = (int)data[0];
        dashInfo = (CStartDash)data[1];
        isReward = (bool)data[2];

        SetInfo();
    }

    private void SetInfo()
    {
        var util = Global.Manager.UI.Util;

        nodes["LBTitle"].Label.text = util.UIText(dashInfo.ContainerName);
        nodes["LBStage"].Label.text = string.Format(util.UIText("Banner_StageInfo"), dashInfo.Stage.ToString());

        // Boxes in the box table show their box icon and name; other rewards show the banner icon.
        if (Table.Manager.Inst.GenData.ArmsBoxDesc.ContainsKey(boxId))
        {
            CArmsBoxDesc desc = Table.Manager.Inst.GenData.ArmsBoxDesc[boxId];
            nodes["SPBoxIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Shop Icon");
            nodes["SPBoxIcon"].Sprite.spriteName = desc.IconSprite;
            nodes["LBBoxName"].Label.text = desc.Name;
        }
        else
        {
            nodes["SPBoxIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
            nodes["SPBoxIcon"].Sprite.spriteName = dashInfo.BannerIcon;
            nodes["LBBoxName"].Label.text = string.Empty;
        }

        nodes["GORewardBtn"].GameObject.SetActive(isReward);
    }

    private void ClickRewardBtn(GameObject go)
    {
        StartDashSet.Req req = new StartDashSet.Req();
        req.mapId = dashInfo.MapID;

        Global.Manager.UI.Panel.ShowSmallConnectingPanel();
        Singleton<ApiTrans>.Inst.Push(req, StartDashSetResp);
    }

    private void StartDashSetResp(string result, string reply, ReqBase reqBase)
    {
        Global.Manager.UI.Panel.EndSmallConnectingPanel();

        if (result != "success")
        {
            EndPanel();
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(result));
            return;
        }

        StartDashSet.Ack ack = NJson.Decode<StartDashSet.Ack>(reply);
        int mapId = ((StartDashSet.Req)reqBase).mapId;

        // The claimed step is the map's next one, so the step count moves on by one.
        if (Global.Data.User.StartDash.ContainsKey(mapId))
        {
            Global.Data.User.StartDash[mapId].step++;
        }
        else
        {
            App.Net.StartDash dash = new App.Net.StartDash();
            dash.step = 1;
            Global.Data.User.StartDash[mapId] = dash;
        }

        if (ack.rewardList != null)
        {
            Global.Box.Arms.ApplyRewardList(ack.rewardList);
        }

        EndPanel();

        if (Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.STARTDASH_PANEL) != UI_PANEL.NONE)
        {
            Global.Manager.UI.Panel.GetPanel(UI_PANEL.STARTDASH_PANEL).GetComponent<StartDashPanel>().SetData();
        }

        if (ack.rewardList != null)
        {
            Global.Manager.UI.Panel.ShowPanel(UI_PANEL.REWARD_INFO_PANEL, new object[] { -1, new List<RewardList> { ack.rewardList } });
        }
    }
}
