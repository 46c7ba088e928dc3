/*
 * Fills one row of the guild stage ranking. Init caches the row's child nodes once, stores the
 * member and candy type, then SetData fills every label from that member. CallUserInfoDetail is
 * bound by name from the list's click trigger; it requests the member's summary, and OnRecv opens
 * the user info panel or, on failure, a popup.
 */
using System;
using System.Collections.Generic;
using Core.Utils;
using TBL.Data;
using UnityEngine;
using Table;
using App.UI;
using App.Net;
using App.Enum;
using Join = App.Net.Guild.Join;

public class GuildRankStageItem : MonoBehaviour
{
	public enum CANDY_TYPE
	{
		SEASON,
		ACCUM,
	}

	Dictionary<string,UnityNode> nodes = null;

	private App.Net.Guild.Join item = null;
	private CANDY_TYPE type;
	private int rank;

	public void Init(Join item, CANDY_TYPE type, int rank = 0)
	{
		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(transform);
		}

		this.item = item;
		this.type = type;
	
		// For ACCUM, the 0-based slot becomes the displayed rank, so slot 0 shows 1; SEASON rows
		// show the server's item.rank and leave this field unchanged.
		if (type == CANDY_TYPE.ACCUM)
			this.rank = rank + 1;

		SetData();
	}

	private void SetData()
	{
		SetRank();
		SetName();
		SetGrade();
		SetCandyChallenge();
		SetStage();
		SetCandyInfo();
		SetMedal();
		SetRaidTicket();
	}

	private void SetRank()
	{
		if (type == CANDY_TYPE.ACCUM)
			nodes["LBRank"].Label.text = rank.ToString();
		else
			nodes["LBRank"].Label.text = item.rank.ToString();
	}

	private void SetName()
	{
		nodes["LBLevel"].Label.text = item.partyLv.ToString();
		nodes["LBName"].Label.text = item.nick;
	}

	private void SetGrade()
	{
		nodes["LBGrade"].Label.text = Global.Manager.UI.Util.GetStrGuildGrade(item.grade);
	}

	private void SetCandyChallenge()
	{
		nodes["LBCandyGoal"].Label.text =  GuildUtil.GetAmountSeasonGoal(item.uuid).ToString();
	}

	private void SetStage()
	{
		nodes["LBMaxStage"].Label.text = item.maxLv.ToString();
	}

	private void SetMedal()
	{
		// For hide instance
		nodes["SPMedal"].GameObject.SetActive(false);

		int stageRank = Global.Data.Ranking.GetStageRank(item.nick);
		if (stageRank != 0)
		{
			string stageRankMedalName = Global.Manager.UI.Util.GetStageRankMedalIconName(stageRank);
			if (!string.IsNullOrEmpty(stageRankMedalName))
			{
				nodes["SPMedal"].Sprite.gameObject.SetActive(true);
				nodes["SPMedal"].Sprite.spriteName = stageRankMedalName;
			}
		}
	}

	/// <summary>
	/// Writes one label per row of the GuildCandy table, numbered from LBCandy_1 in enumeration
	/// order. SEASON reads item.candy; ACCUM reads item.accum and also adds the season value, so 40
	/// accumulated plus 10 this season shows 50. Missing keys count as 0, and "n0" adds group
	/// separators with no decimals.
	/// </summary>
	private void SetCandyInfo()
	{
		var candyTable = type == CANDY_TYPE.SEASON ? item.candy : item.accum;

		var enumerator = Singleton<Manager>.Inst.Reader.GuildCandy.GetEnumerator();

		var i = 1;
		while (enumerator.MoveNext())
		{
			CGuildCandy candy = enumerator.Current.Value;
			int candyKey = enumerator.Current.Key;

			float candyValue = (candyTable != null && candyTable.ContainsKey(candyKey)) ? candyTable[candyKey] : 0;

			if (type != CANDY_TYPE.SEASON && item.candy != null && item.candy.ContainsKey(candyKey))
				candyValue += item.candy[candyKey];

			nodes["LBCandy_" + i++].Label.text = candyValue.ToString("n0");
		}
	}

	private void SetRaidTicket()
	{
		// Hides one ticket icon per raid used: RaidNum 1 hides SPRaidTicket01 and shows
		// SPRaidTicket02; nodes that are absent are skipped.
		for (int raidCount = 0; raidCount < 2; raidCount++)
		{
			string str = "SPRaidTicket0";
			str += (raidCount + 1).ToString();

			if (!nodes.ContainsKey(str))
				continue;

			if (item.RaidNum > raidCount)
				nodes[str].GameObject.SetActive(false);
			else
				nodes[str].GameObject.SetActive(true);
		}
	}

	private void CallUserInfoDetail()
	{
		if (Global.Data.Guild.Data == null) return;
		UserSummary.Req node = new UserSummary.Req();
		node.nick = item.nick;
		Singleton<App.Net.ApiTrans>.Inst.PushSync(node, OnRecv);
	}

	private void OnRecv(string result, string reply, ReqBase req)
	{
		try
		{
			// Any result other than "success" goes to the catch, which looks up the result text as
			// a UI text key and shows it in a popup.
			if (result != "success")
				throw new Exception(result);

			UserSummary.Ack ack = NJson.Decode<UserSummary.Ack>(reply);
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_USER_INFO_PANEL,
			new object[] { GuildUserInfoPanel.VIEW_TYPE.COMMEND, item, ack });
		}
		catch (Exception error)
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL,
			new object[] { Global.Manager.UI.Util.UIText("UI_ETC_140"),
				Global.Manager.UI.Util.UIText(error.Message)});
		}
	}
} // End of class
