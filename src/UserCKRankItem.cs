/*
 * Fills one row of a kingdom ranking list from a server summary: rank, level, name, an optional
 * stage-rank medal, guild emblem and name, and the stage reached. A table constant splits stages
 * into normal and high difficulty. That split decides which of two serialized objects is active
 * and which label receives the stage number.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserCKRankItem : MonoBehaviour {

    /// <summary>
    /// Exactly one of these two objects is active, chosen by comparing stageNo with the difficulty
    /// constant.
    /// </summary>
    [SerializeField] private GameObject normalDifficultyObj;
    [SerializeField] private GameObject highDifficultyObj;

    [SerializeField]
    UILabel labelNormalRank;

    [SerializeField]
    UILabel labelHighDifficultyRank;


    private App.Net.RankTopList.KingdomAck.Summary item;
    Dictionary<string, App.UI.UnityNode> nodes;
    
    public void Init(App.Net.RankTopList.KingdomAck.Summary item) {
        this.item = item;

        // The node lookup is built on the first Init only, so the row can be re-initialised with
        // new data.
        if ( nodes == null )
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
        }
        SetData();
    }

    private void SetData() {
        // Example: with the constant at 50, stage 50 or above shows the high-difficulty object;
        // stage 49 shows the normal one.
        highDifficultyObj.SetActive(item.stageNo >= (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Kingdom_Difficulty_Change_Stage"].Value);
        normalDifficultyObj.SetActive(!highDifficultyObj.activeSelf);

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
        nodes["SPMedal"].Sprite.gameObject.SetActive(false);

        // A result of 0 means no stage rank, which leaves the medal hidden.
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

        // Background colour, mark colour and mark sprite each come from separate GuildIcon rows
        // indexed by the emblem's bg, color and mark.
        if ( item.guildEmblem != null ) {
            nodes["GOGuildGrp"].GameObject.SetActive(true);
            nodes["GOFlagBg"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIconTbl[item.guildEmblem.bg].BGColor);
            nodes["GOMark"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(guildIconTbl[item.guildEmblem.color].IconColor);
            nodes["GOMark"].Sprite.spriteName = guildIconTbl[item.guildEmblem.mark].Icon;

        } else {
            nodes["GOGuildGrp"].GameObject.SetActive(false);
        }

        nodes["LBGuildName"].Label.text = item.guildName;

        // High stages are renumbered from 1. Example: constant 50 and stage 53 give 53 - 49 = 4.
        // Only the label for the active difficulty is written.
        if ( item.stageNo >= (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Kingdom_Difficulty_Change_Stage"].Value )
            labelHighDifficultyRank.text = (item.stageNo - ((int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Kingdom_Difficulty_Change_Stage"].Value - 1)).ToString();
        else
            labelNormalRank.text = item.stageNo.ToString();
    }

}
