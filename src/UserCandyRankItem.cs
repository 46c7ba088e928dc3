/*
 * Fills one row of a candy ranking list from a server summary: rank, level, name, an optional
 * stage-rank medal, and guild emblem and name. It also shows two candy counts read from the
 * summary's candy dictionary. Init must be called before anything is shown, and it builds the
 * child node lookup only once.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserCandyRankItem : MonoBehaviour {

    private App.Net.RankTopList.CandyUserAck.Summary item;
    Dictionary<string, App.UI.UnityNode> nodes;
    
    public void Init(App.Net.RankTopList.CandyUserAck.Summary item) {
        this.item = item;

        if ( nodes == null )
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
        }
        SetData();
    }

    private void SetData() {
        SetRank();
        SetGuildInfo();
        SetUserInfo();
    }

    private void SetRank() {
        nodes["LBRanking"].Label.text = item.ranking.ToString();
    }

    private void SetUserInfo() {
        nodes["LBLevel"].Label.text = item.level.ToString();
        nodes["LBName"].Label.text = "" + item.nick;
        // The medal is hidden first and shown only when a stage rank and a matching icon name both
        // exist.
        nodes["SPMedal"].Sprite.gameObject.SetActive(false);
        // 0 means the user has no stage rank.
        int stageRank = Global.Data.Ranking.GetStageRank(item.nick);
        if ( stageRank != 0 )
        {
            string medalIconName = Global.Manager.UI.Util.GetStageRankMedalIconName(stageRank);
            if ( string.IsNullOrEmpty(medalIconName) == false )
            {
                nodes["SPMedal"].Sprite.gameObject.SetActive(true);
                nodes["SPMedal"].Sprite.spriteName = medalIconName;
            }
            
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
        // Each label reads a fixed key from the candy dictionary and shows "0" when that key is
        // absent.
        nodes["LBCandy1"].Label.text = item.candy.ContainsKey(7030)? item.candy[7030].ToString() : "0";
        nodes["LBCandy2"].Label.text = item.candy.ContainsKey(7020) ? item.candy[7020].ToString() : "0";
        
    }

}
