/*
 * Fills one row of a guild candy ranking list from a server summary entry: rank, emblem, guild
 * name, member count against a table cap, and two candy counts. Init stores the entry, caches the
 * child nodes, then redraws; the entry's gid is used to request the guild summary, whose reply
 * opens the guild info panel or an error popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Core.Utils;
using Core.BigInt;
using static Global;
using App.UI;
using App.Game;
using Spine;
using Spine.Unity;
using Table;
using TBL;
using TBL.Data;
using DG.Tweening;
using App;
using App.Enum;
using App.Net;
using App.Data;

public class GuildCandyRankItem : MonoBehaviour
{
	private RankTopList.CandyGuildAck.Summary item;

	private Dictionary<string, UnityNode> nodes;

	public void Init(RankTopList.CandyGuildAck.Summary item)
	{
		this.item = item;
		// The node map is built only once, so a reused row can be given a new entry without
		// walking its children again.
		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(base.transform);
		}
		SetData();
	}

	private void SetData()
	{
		SetRank();
		SetGuildInfo();
	}

	private void SetRank()
	{
		nodes["LBRanking"].Label.text = item.ranking.ToString();
	}

	private void SetGuildInfo()
	{
		TBL.GuildIcon guildIcon = Singleton<Table.Manager>.Inst.Reader.GuildIcon;
		// All three emblem fields index the same icon table: bg picks the flag colour, color picks
		// the mark tint, and mark picks the sprite name.
		nodes["GOFlagBg"].Sprite.color = (Color)Global.Manager.UI.Util.ConvertColorHex(guildIcon[item.guildEmblem.bg].BGColor);
		nodes["GOMark"].Sprite.color = (Color)Global.Manager.UI.Util.ConvertColorHex(guildIcon[item.guildEmblem.color].IconColor);
		nodes["GOMark"].Sprite.spriteName = guildIcon[item.guildEmblem.mark].Icon;
		nodes["LBGuildName"].Label.text = item.guildName;
		nodes["LBCapacity"].Label.text = item.joinNum + "/" + Singleton<Table.Manager>.Inst.Reader.CONST["Guild_Max_Member"].Value;
		// A candy key missing from the dictionary shows as 0 rather than failing the lookup.
		nodes["LBCandy1"].Label.text = (item.candy.ContainsKey(7030L) ? item.candy[7030L].ToString() : "0");
		nodes["LBCandy2"].Label.text = (item.candy.ContainsKey(7020L) ? item.candy[7020L].ToString() : "0");
	}

	private void CallDetailInfo()
	{
		Global.Data.Guild.SummaryReq(item.gid, OpenInfoPanel);
	}

	private void OpenInfoPanel(Exception error, ReqBase reqBase)
	{
		try
		{
			// Rethrowing the request error sends it through the same catch as a failed cast, so
			// every failure ends in one popup whose body is the exception message passed through
			// UIText.
			if (error != null)
			{
				throw error;
			}
			GuildSummary.Ack ack = (GuildSummary.Ack)reqBase;
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_INFO_PANEL, ack.guild);
		}
		catch (Exception ex)
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(ex.Message));
		}
	}
}
