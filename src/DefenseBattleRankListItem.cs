/*
 * Fills one ranking row from a MineRanking: rank, party level, nickname, guild name with emblem,
 * wave and play time. It uses the same steps as the non-null path of
 * DefenseBattleRankInfoRankGroup.MyRankInfo.SetData, and the rank group calls Init when it gives a
 * row a list entry.
 */
using System;
using UnityEngine;
using Random = System.Random;
using App.Net;
using Core.Utils;

public class DefenseBattleRankListItem : MonoBehaviour
{
    [SerializeField]
    private GameObject guildFlagObj;

    [SerializeField]
    private UILabel labelRank;
    [SerializeField]
    private UILabel labelLv;
    [SerializeField]
    private UILabel labelName;
    [SerializeField]
    private UILabel labelGuild;
    [SerializeField]
    private UILabel labelWave;
    [SerializeField]
    private UILabel labelTime;

    [SerializeField]
    private UISprite iconGuildMark;
    [SerializeField]
    private UISprite iconGuildFlag;
    /// <summary>
    /// r and r.context must be non-null. A missing nickname leaves the name label empty.
    /// </summary>
    public void Init(MineRanking r)
    {
        labelRank.text = r.ranking.ToString();
        labelLv.text = r.context.partyLv.ToString();
        if (string.IsNullOrEmpty(r.context.nick))
        {
            labelName.text = string.Empty;
        }
        else
        {
            labelName.text = r.context.nick;
        }

        // The guild flag appears only for a non-empty guild name.
        if (string.IsNullOrEmpty(r.context.guildName))
        {
            guildFlagObj.SetActive(false);
            labelGuild.text = string.Empty;
        }
        else
        {
            guildFlagObj.SetActive(true);
            labelGuild.text = r.context.guildName;
            App.Net.Guild.Emblem emblem = r.context.emblem;
            // Without an emblem the flag keeps its previous colors and icon, which carry over when
            // a row object is reused.
            if (emblem != null)
            {
                var guildIconTable = Singleton<Table.Manager>.Inst.Reader.GuildIcon;
                // Emblem values below 1 fall back to GuildIcon row 1, so color 0 reads row 1's
                // IconColor.
                int bgIndex = emblem.bg < 1 ? 1 : emblem.bg;
                int clolrIndex = emblem.color < 1 ? 1 : emblem.color;
                int markIndex = emblem.mark < 1 ? 1 : emblem.mark;
                iconGuildFlag.color = Global.Manager.UI.Util.ConvertColorHex(guildIconTable[bgIndex].BGColor);
                iconGuildMark.color = Global.Manager.UI.Util.ConvertColorHex(guildIconTable[clolrIndex].IconColor);
                iconGuildMark.spriteName = guildIconTable[markIndex].Icon;
            }

        }

        // idx is shown as the wave number, and playTime is formatted with argument 2.
        labelWave.text = r.context.idx.ToString();
        labelTime.text = Global.Manager.UI.Util.ConvertSecToTimeString(r.context.playTime, 2);
    }
}
