/*
 * Fills one row of the PvP ranking list from a server ranking summary: rank, level, nickname,
 * guild, points, win/tie/loss record and a stage rank medal. Init caches the child node map on
 * first use and stores the summary, so a row can be re-initialised with another entry.
 */
using System.Collections.Generic;
using Core.Utils;
using Table;
using TBL.Data;
using static App.Net.RankTopList;
using UnityEngine;
using App.UI;

public class PvPRankItem : MonoBehaviour
{
    private Dictionary<string, UnityNode> nodes;
	private App.Net.RankTopList.PvPAck.Summary item;

	public void Init(App.Net.RankTopList.PvPAck.Summary item)
	{
		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(transform);
		}

		this.item = item;

		SetData();
	}

	void SetData()
	{
		SetRank();
		SetLevel();
		SetName();
		SetGuild();
		SetPoint();
		SetRecord();

        SetStageRankMedal();
	}

	void SetRank()
	{
		nodes["LBRanking"].Label.text = item.ranking.ToString();
	}

	void SetLevel()
	{
		nodes["LBLevel"].Label.text = item.level.ToString();
	}

	void SetName()
	{
		nodes["LBName"].Label.text = item.nick;
	}

	void SetGuild()
	{
		// A row with a null or empty guild name shows "-" and hides the flag. Otherwise the
		// emblem's bg, color and mark indexes each select a guild icon table row, which supplies
		// the background colour, the mark colour and the mark sprite.
		if (item.guildName != null && !item.guildName.Equals(string.Empty))
		{
			TBL.GuildIcon iconTable = Singleton<Table.Manager>.Inst.Reader.GuildIcon;

			nodes["LBGuildName"].Label.text = item.guildName;
			nodes["GOFlagBg"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(iconTable[item.guildEmblem.bg].BGColor);
			nodes["GOMark"].Sprite.color = Global.Manager.UI.Util.ConvertColorHex(iconTable[item.guildEmblem.color].IconColor);
			nodes["GOMark"].Sprite.spriteName = iconTable[item.guildEmblem.mark].Icon;
			nodes["GOFlagGrp"].GameObject.SetActive(true);
		}
		else
		{
			nodes["LBGuildName"].Label.text = "-";
			nodes["GOFlagGrp"].GameObject.SetActive(false);
		}
	}

	void SetPoint()
	{
		nodes["LBPoint"].Label.text = item.points.ToString();
	}

	void SetRecord()
	{
		// The record reads as win/tie/lose, for example "12/3/5".
		nodes["LBRecord"].Label.text = item.win + "/" + item.tie + "/" + item.lose;
	}

    void SetStageRankMedal()
    {
        // The medal is shown only when the nickname's stage rank is non-zero and maps to a
        // non-empty icon name.
        nodes["SPMedal"].GameObject.SetActive(false);

        int stageRank = Global.Data.Ranking.GetStageRank(item.nick);
        if (stageRank != 0)
        {
            var medalIconName = Global.Manager.UI.Util.GetStageRankMedalIconName(stageRank);
            if (!string.IsNullOrEmpty(medalIconName))
            {
                nodes["SPMedal"].Sprite.gameObject.SetActive(true);
                nodes["SPMedal"].Sprite.spriteName = medalIconName;
            }
        }
    }
}
