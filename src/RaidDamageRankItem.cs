using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One row of the raid damage ranking: place, the member's nick and the damage dealt. rank is the
/// zero-based place in the sorted list; a null join leaves the row blank.
/// </summary>
public class RaidDamageRankItem : MonoBehaviour
{
    private Dictionary<string, App.UI.UnityNode> nodes;

    public void Init(App.Net.RaidBoss.Join join, int rank)
    {
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
        }

        if (join == null)
        {
            nodes["LBRank"].Label.text = string.Empty;
            nodes["LBName"].Label.text = string.Empty;
            nodes["LBDamage"].Label.text = string.Empty;
            return;
        }

        // The nick comes from the guild's member list; a member who left shows no name.
        var member = Global.Data.Guild.Data.joins.Find(x => x.uuid.Equals(join.uuid));

        nodes["LBRank"].Label.text = (rank + 1).ToString();
        nodes["LBName"].Label.text = member != null ? member.nick : string.Empty;
        nodes["LBDamage"].Label.text = Global.Manager.UI.Util.ConvertStringToDisplay(join.damage);
    }
}
