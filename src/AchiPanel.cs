using System.Collections.Generic;
using UnityEngine;
using App.Enum;
using App.Net;
using Core.Utils;

/// <summary>
/// Achievement list: for each of the player's achievements its level, the progress towards the
/// current level's goal and a button that claims the level's reward once the goal is reached.
/// Claims go through App.UI.Achievement, one at a time; the rewards are applied there and shown
/// here.
/// </summary>
public class AchiPanel : TSBasePanel
{
    private Dictionary<string, App.UI.UnityNode> nodes;
    private List<GameObject> prefabPool = new List<GameObject>();
    private List<App.Net.Achievement> nowList = new List<App.Net.Achievement>();

    public override void Init(UI_PANEL panel, params object[] data)
    {
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
        }

        base.Init(panel, data);

        SetList();
    }

    private void SetList()
    {
        nowList.Clear();
        foreach (App.Net.Achievement ach in Global.Data.User.Achievements.Values)
        {
            if (Singleton<Table.Manager>.Inst.Reader.Achievement.ContainsKey(ach.idx))
            {
                nowList.Add(ach);
            }
        }
        nowList.Sort((x, y) => x.idx.CompareTo(y.idx));

        GameObject grid = nodes["GOItemGrid"].GameObject;
        for (int i = prefabPool.Count; i < nowList.Count; i++)
        {
            GameObject go = Global.Manager.Resource.LoadUiResource("UI/Achi/AchiItem");
            Global.Manager.UI.Util.SetChild(grid, go);
            UIEventListener.Get(Global.Manager.UI.Util.GetAllChild(go.transform)["GORewardBtn"].GameObject).onClick = ClickReward;
            prefabPool.Add(go);
        }

        for (int i = 0; i < prefabPool.Count; i++)
        {
            prefabPool[i].SetActive(i < nowList.Count);
            if (i < nowList.Count)
            {
                SetItem(prefabPool[i], nowList[i]);
            }
        }

        grid.GetComponent<UIGrid>().Reposition();
    }

    /// <summary>
    /// A finished achievement (level at MaxLevel) shows as complete; otherwise the goal is the
    /// current level's AchLevel.
    /// </summary>
    private void SetItem(GameObject go, App.Net.Achievement ach)
    {
        Dictionary<string, App.UI.UnityNode> itemNodes = Global.Manager.UI.Util.GetAllChild(go.transform);
        TBL.Data.CAchievement info = Singleton<Table.Manager>.Inst.Reader.Achievement[ach.idx];
        bool isComplete = ach.level >= info.MaxLevel;

        go.name = ach.idx.ToString();
        itemNodes["LBName"].Label.text = info.Name;
        itemNodes["LBLevel"].Label.text = ach.level + "/" + info.MaxLevel;
        itemNodes["GOCompleteGrp"].GameObject.SetActive(isComplete);

        if (isComplete)
        {
            itemNodes["LBProgress"].Label.text = string.Empty;
            itemNodes["GORewardBtn"].GameObject.SetActive(false);
            return;
        }

        int goal = info.AchLevel(ach.level);
        itemNodes["LBDesc"].Label.text = string.Format(info.Desc, goal);
        itemNodes["LBProgress"].Label.text = ach.value + "/" + goal;
        itemNodes["GORewardBtn"].GameObject.SetActive(ach.value >= goal);
    }

    private void ClickReward(GameObject go)
    {
        // The button sits directly under its row, which is named after the achievement's idx.
        int idx = int.Parse(go.transform.parent.name);
        Global.Manager.UI.Data.Achievement.GetAchiReward(idx, OnReward);
    }

    private void OnReward(RewardList rewardList)
    {
        SetList();

        if (Global.Manager.UI.Panel.IsActivePanel(UI_PANEL.ASSET_PANEL) != UI_PANEL.NONE)
        {
            Global.Manager.UI.Panel.GetPanel(UI_PANEL.ASSET_PANEL).GetComponent<AssetPanel>().SetAchiNotify();
        }

        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.REWARD_INFO_PANEL, new object[] { -1, new List<RewardList> { rewardList } });
    }
}
