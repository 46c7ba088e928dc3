/*
 * Fills one row of the guild contribution ranking with a member's rank, level, name, stage medal
 * and grade, plus four contribution amounts and their sum. A summary request by nickname can open
 * that member's info panel from the row.
 */
using App.Net;
using App.Enum;
using App.UI;
using Core.BigInt;
using System;
using System.Collections.Generic;
using UnityEngine;
using static Global;


public class GuildRankContributionItem : MonoBehaviour
{
	private Dictionary<string, UnityNode> nodes;

	private Guild.Join item;
	private GuildContribution.Ack.Data contributionData;
	private int rank;

	public void Init(Guild.Join item, GuildContribution.Ack.Data data, int rank)
	{
		if(nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(transform);
		}

		this.item = item;
		this.rank = rank;
		this.contributionData = data;

		SetData();
	}

	private void SetData()
	{
		SetUserInfo();
		SetContributionValue();
	}

	private void SetUserInfo()
	{
		// rank is zero-based, so rank 0 shows as 1.
		nodes["LBRank"].Label.text = (this.rank + 1).ToString();
		nodes["LBLevel"].Label.text = item.partyLv.ToString();
		nodes["LBName"].Label.text = item.nick;

		nodes["SPMedal"].GameObject.SetActive(false);
		// This local shadows the rank field and holds the member's stage ranking; 0 means no
		// medal, and a medal also needs a non-empty icon name.
		int rank = Global.Data.Ranking.GetStageRank(item.nick);
		if(rank != 0)
		{
			string spriteName = Global.Manager.UI.Util.GetStageRankMedalIconName(rank);
			if(!string.IsNullOrEmpty(spriteName)){
				nodes["SPMedal"].GameObject.SetActive(true);
				nodes["SPMedal"].Sprite.spriteName = spriteName;
			}
		}

		nodes["LBGrade"].Label.text = Global.Manager.UI.Util.GetStrGuildGrade(item.grade);
	}

	private void SetContributionValue()
	{
		// All values start at 0, so missing data or missing keys still show a number.
		nodes["LBCandy"].Label.text = 0.ToString();
		nodes["LBRaid"].Label.text = 0.ToString();
		nodes["LBReturn"].Label.text = 0.ToString();
		nodes["LBWeapon"].Label.text = 0.ToString();

		nodes["LBTotal"].Label.text = 0.ToString();

		if(contributionData == null)
		{
			return;
		}


		// Keys 1 to 4 are candy, raid, return and weapon. Each amount is shown through
		// BigInteger's display format, while the total is summed as an int and shown plainly, e.g.
		// {1:5, 3:7} gives candy 5, return 7 and total 12.
		int total = 0;
		if (contributionData.ContainsKey(1))
		{
			BigInteger candy_amount = new BigInteger(contributionData[1]);
			nodes["LBCandy"].Label.text = candy_amount.ToDisplay();
			total += contributionData[1];
		}

		if (contributionData.ContainsKey(2))
		{
			BigInteger raid_amount = new BigInteger(contributionData[2]);
			nodes["LBRaid"].Label.text = raid_amount.ToDisplay();
			total += contributionData[2];
		}

		if (contributionData.ContainsKey(3))
		{
			BigInteger return_amount = new BigInteger(contributionData[3]);
			nodes["LBReturn"].Label.text = return_amount.ToDisplay();
			total += contributionData[3];
		}

		if (contributionData.ContainsKey(4))
		{
			BigInteger weaponAmount = new BigInteger(contributionData[4]);
			nodes["LBWeapon"].Label.text = weaponAmount.ToDisplay();
			total += contributionData[4];
		}

		nodes["LBTotal"].Label.text = total.ToString();
	}


	private void CallUserInfoDetail()
	{
		if (Global.Data.Guild.Data == null)
			return;

		UserSummary.Req req = new UserSummary.Req();
		req.nick = item.nick;
		App.Net.ApiTrans.Inst.PushSync(req, OnRecv);
	}

	private void OnRecv(string result, string reply, App.Net.ReqBase req)
	{
		try
		{
			if (result != "success")
			{
				// A failed result is thrown so the catch below shows it in the same popup as other
				// errors.
				throw new Exception(result);
			}

			UserSummary.Ack ack = Core.Utils.NJson.Decode<App.Net.UserSummary.Ack>(reply);

			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GUILD_USER_INFO_PANEL, new object[] { GuildUserInfoPanel.VIEW_TYPE.COMMEND, item, ack });
		}
		catch (Exception e)
		{
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[] { Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(e.Message) });
		}
	}
}
