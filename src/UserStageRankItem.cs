/*
 * Fills one row of a daily stage ranking list from a server summary: rank, level, name, guild
 * emblem and name, max level and day number. A medal is shown when the top-ranker map returned by
 * GetStageTopRanker(null) has an icon for this nickname. The child node lookup is built once on
 * the first Init.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserStageRankItem : MonoBehaviour {

    private App.Net.RankTopList.DailyStageAck.Summary item;
    Dictionary<string, App.UI.UnityNode> nodes;
    
    public void Init(App.Net.RankTopList.DailyStageAck.Summary item) {
        this.item = item;

        if ( nodes == null )
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
        }
        SetData();
    }

    private void SetData() {
        SetRank();
        SetUserInfo();
        SetGuildInfo();
    }

    private void SetRank() {
        nodes["LBRanking"].Label.text = item.ranking.ToString();
    }

    private void SetUserInfo() {
        nodes["LBLevel"].Label.text = item.level.ToString();
        nodes["LBName"].Label.text = "" + item.nick;
        // Hidden first, so the medal stays hidden whenever the early return below is taken.
        nodes["SPMedal"].Sprite.gameObject.SetActive(false);

        // The top-ranker map is keyed by nickname; with no map, the guild info is still filled by
        // SetData afterwards.
        var rankTopList = Global.Data.Ranking.GetStageTopRanker(null);
        if (rankTopList == null)
        {
            return;
        }

        int nowRanking = rankTopList[item.nick];
        string medalIconName = Global.Manager.UI.Util.GetStageRankMedalIconName(nowRanking);
        // An empty icon name means the ranking has no medal, so the sprite stays hidden.
        if (medalIconName.Length > 0)
        {
            nodes["SPMedal"].Sprite.gameObject.SetActive(true);
            nodes["SPMedal"].Sprite.spriteName = medalIconName;
        }
    }

    private void SetGuildInfo(){
        var guildIconTbl = Core.Utils.Singleton<Table.Manager>.Inst.Reader.GuildIcon;

        // Each emblem part indexes the GuildIcon table separately; without an emblem the whole
        // guild group is hidden.
        if ( item.guildEmblem != null ) {
            nodes["GOGuildGrp"].GameObject.SetActive(true);
            nodes["GOFlagBg"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIconTbl[item.guildEmblem.bg].BGColor);
            nodes["GOMark"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIconTbl[item.guildEmblem.color].IconColor);
            nodes["GOMark"].Sprite.spriteName = guildIconTbl[item.guildEmblem.mark].Icon;

        } else {
            nodes["GOGuildGrp"].GameObject.SetActive(false);
        }

        nodes["LBGuildName"].Label.text = item.guildName;
        nodes["LBStage1"].Label.text = item.maxLv.ToString();
        nodes["LBStage2"].Label.text = item.dayNum.ToString();
    }

}
