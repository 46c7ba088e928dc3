using System.Collections.Generic;
using System.Text;
using App.Enum;
using App.Net;

/// <summary>
/// Shows what the daily mine defence ranking paid: data[0] is the reward list of the claim, already
/// applied, which may be null when nothing was paid.
/// </summary>
public class DefenseBattleRankRewardPanel : TSBasePanel
{
    private Dictionary<string, App.UI.UnityNode> nodes;

    public override void Init(UI_PANEL panel, params object[] data)
    {
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
        }

        base.Init(panel, data);

        RewardList rewardList = data.Length > 0 ? (RewardList)data[0] : null;
        StringBuilder sb = new StringBuilder();

        if (rewardList != null)
        {
            for (int i = 0; i < rewardList.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append('\n');
                }
                sb.Append(Global.Manager.UI.Util.GetRewardString(rewardList[i]));
            }
        }

        nodes["LBReward"].Label.text = sb.ToString();
    }
}
