using GameServer;
using Xunit;

namespace Game.Tests
{
	/// <summary>The defense battle run (issue 21, job 32) as the Player drives it from the main screen.</summary>
	[Collection("Game")]
	public class DefenseTests
	{
		static GameServer.Player Me()
		{
			var players = (System.Collections.Generic.Dictionary<string, GameServer.Player>)typeof(Store).GetField("players", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameHost.Server.Store);
			foreach (GameServer.Player p in players.Values)
			{
				if (p.Uid == Global.Data.User.Uid)
					return p;
			}
			return null;
		}

		static string Text(string path)
		{
			return GameHost.Find(path).GetComponent<UILabel>().text;
		}

		static int Tickets()
		{
			return J.Int(J.Child(Me().Account, "mineTicket"), "_c");
		}

		static void Nick(string nick)
		{
			Me().Account["nick"] = nick;
			Global.Data.User.UpdateNick(nick);
		}

		/// <summary>The lobby opened from the menu, then its party panel with the first hero put in the front line.</summary>
		static void OpenPartyWithOneHero()
		{
			GameHost.Click("MainPanel/Container/MenuGrp/DefenseBattle");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") != null, 10), GameHost.Dump(null));
			GameHost.Click("DefenseBattlePanel/MainPanel/BtnParty");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePartyPanel") != null, 10), GameHost.Dump(null));
			GameHost.Click("DefenseBattlePartyPanel/MainPanel/CharGrid/DGPartyListItem(Clone)");
			Assert.Equal("1/4", Text("DefenseBattlePartyPanel/MainPanel/LBFrontNums"));
		}

		/// <summary>The party lines back to empty (the lobby starts without a party).</summary>
		static void ClearParty()
		{
			Global.Data.User.SetDefenseBattleFrontLines(new int[4]);
			Global.Data.User.SetDefenseBattleBackLines(new int[4]);
		}

		// Job 32: with a nickname and a hero put in the front line (party panel), Go takes an entry
		// ticket (MineIn) and opens the DefenseBattle scene and its HUD; the waves are fought until
		// the lives run out, MineReward keeps the best wave, the result panel shows it and Close
		// returns to the stage.
		[Fact]
		public void DefenseRunEntersWithThePartyAndEndsOnTheResult()
		{
			GameHost.Start();
			string nick = Global.Data.User.Nick;
			Nick("Hero");
			try
			{
				OpenPartyWithOneHero();
				int tickets = Tickets();
				GameHost.Click("DefenseBattlePartyPanel/MainPanel/BtnGo");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleMainPanel") != null, 60), GameHost.Dump(null));
				Assert.Equal(tickets - 1, Tickets());
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleResultPanel") != null, 600), GameHost.Dump(null));
				int wave = int.Parse(Text("DefenseBattleResultPanel/MainPanel/LBWave"));
				Assert.True(wave > 1, GameHost.Dump("DefenseBattleResultPanel"));
				Assert.Equal(wave, J.Int(J.Child(Me().Account, "mine"), "bestWaveRecord"));
				Assert.Equal((tickets - 1) + "/1", Text("DefenseBattleResultPanel/MainPanel/BtnQuickGame/LBCost"));
				GameHost.Click("DefenseBattleResultPanel/MainPanel/BtnClose");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel") != null && GameHost.Find("DefenseBattleResultPanel") == null, 120), GameHost.Dump(null));
				if (GameHost.Find("DefenseBattlePanel") != null)
					GameHost.Click("DefenseBattlePanel/MainPanel/BtnClose");
			}
			finally
			{
				Nick(nick);
				ClearParty();
			}
		}

		// DefenseBattleMainPanel's return button pauses the run (DEFENSE_PAUSE_BATTLE_PANEL):
		// Continue goes on with the same wave, Quit ends the run as failed on the result panel.
		[Fact]
		public void DefensePauseContinuesOrQuitsTheRun()
		{
			GameHost.Start();
			string nick = Global.Data.User.Nick;
			Nick("Hero");
			try
			{
				OpenPartyWithOneHero();
				GameHost.Click("DefenseBattlePartyPanel/MainPanel/BtnGo");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleMainPanel") != null && Global.Manager.Battle.DefenseBattle.IsLoaded, 60), GameHost.Dump(null));
				GameHost.Click("DefenseBattleMainPanel/BtnReturn");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePausePanel") != null, 10), GameHost.Dump(null));
				string wave = Text("DefenseBattleMainPanel/LBWave");
				GameHost.Wait(5);
				Assert.Equal(wave, Text("DefenseBattleMainPanel/LBWave"));
				GameHost.Click("DefenseBattlePausePanel/MainPanel/BtnContinue");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePausePanel") == null, 10), GameHost.Dump(null));
				Assert.False(Global.Manager.Battle.DefenseBattle.IsPause);
				GameHost.Click("DefenseBattleMainPanel/BtnReturn");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePausePanel") != null, 10), GameHost.Dump(null));
				GameHost.Click("DefenseBattlePausePanel/MainPanel/BtnQuit");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleResultPanel") != null, 60), GameHost.Dump(null));
				GameHost.Click("DefenseBattleResultPanel/MainPanel/BtnClose");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel") != null && GameHost.Find("DefenseBattleResultPanel") == null, 120), GameHost.Dump(null));
				if (GameHost.Find("DefenseBattlePanel") != null)
					GameHost.Click("DefenseBattlePanel/MainPanel/BtnClose");
			}
			finally
			{
				Nick(nick);
				ClearParty();
			}
		}

		// DefenseBattlePanel.ReqMineIn: without a nickname Go shows the code's own message and no
		// ticket is taken; the party panel's Confirm keeps the lines, so the lobby's battle button
		// is uncovered.
		[Fact]
		public void DefenseGoNeedsANickname()
		{
			GameHost.Start();
			string nick = Global.Data.User.Nick;
			Nick(string.Empty);
			try
			{
				OpenPartyWithOneHero();
				int tickets = Tickets();
				GameHost.Click("DefenseBattlePartyPanel/MainPanel/BtnGo");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("PopupPanel") != null, 10), GameHost.Dump(null));
				Assert.Contains(Global.Manager.UI.Util.UIText("UI_DefMod_070"), GameHost.Dump("PopupPanel"));
				Assert.Equal(tickets, Tickets());
				Global.Manager.UI.Panel.GetActiveBasePanel(App.Enum.UI_PANEL.POPUP_PANEL).EndPanel();
				GameHost.Click("DefenseBattlePartyPanel/MainPanel/BtnConfirm");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePartyPanel") == null, 10), GameHost.Dump(null));
				Assert.Null(GameHost.Find("DefenseBattlePanel/MainPanel/BtnGoBattle/Disabled"));
				GameHost.Click("DefenseBattlePanel/MainPanel/BtnClose");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") == null, 10), GameHost.Dump(null));
			}
			finally
			{
				Nick(nick);
				ClearParty();
			}
		}

		// DEFENSE_INFO_PANEL from the lobby's help button: Next steps through the five UI_DefMod texts
		// and wraps back to the one it opened on; Close returns to the lobby.
		[Fact]
		public void DefenseInfoPagesWrapAround()
		{
			GameHost.Start();
			GameHost.Click("MainPanel/Container/MenuGrp/DefenseBattle");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") != null, 10), GameHost.Dump(null));
			GameHost.Click("DefenseBattlePanel/MainPanel/BtnHelp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleInfoPanel") != null, 10), GameHost.Dump(null));
			string first = Text("DefenseBattleInfoPanel/MainPanel/LBDesc");
			var seen = new System.Collections.Generic.HashSet<string>();
			for (int i = 0; i < 5; i++)
			{
				seen.Add(Text("DefenseBattleInfoPanel/MainPanel/LBDesc"));
				GameHost.Click("DefenseBattleInfoPanel/MainPanel/BtnNext");
			}
			Assert.Equal(first, Text("DefenseBattleInfoPanel/MainPanel/LBDesc"));
			Assert.Equal(5, seen.Count);
			Assert.Contains(Global.Manager.UI.Util.UIText("UI_DefMod_025"), seen);
			GameHost.Click("DefenseBattleInfoPanel/MainPanel/BtnClose");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleInfoPanel") == null, 10), GameHost.Dump(null));
			GameHost.Click("DefenseBattlePanel/MainPanel/BtnClose");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") == null, 10), GameHost.Dump(null));
		}

		// DEFENSE_DAILY_REWARDS_INFO_PANEL from the lobby's reward help: the seven MineRewardInfo days
		// listed from today on, today's row in the today style; Confirm closes it.
		[Fact]
		public void DefenseDailyRewardsListTheWeekFromToday()
		{
			GameHost.Start();
			GameHost.Click("MainPanel/Container/MenuGrp/DefenseBattle");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") != null, 10), GameHost.Dump(null));
			GameHost.Click("DefenseBattlePanel/MainPanel/Reward/BtnRewardHelp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleDailyRewardPanel") != null, 10), GameHost.Dump(null));
			UnityEngine.Transform grid = GameHost.Find("DefenseBattleDailyRewardPanel/MainPanel/ItemGrid").transform;
			Assert.Equal(7, grid.childCount);
			int today = (int)Global.Utils.ToLocalTime().DayOfWeek;
			Assert.True(grid.GetChild(0).Find("TodaySet").gameObject.activeSelf);
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_DefMod_0" + (32 + today)), grid.GetChild(0).Find("TodaySet/LBDay").GetComponent<UILabel>().text);
			Assert.False(grid.GetChild(1).Find("TodaySet").gameObject.activeSelf);
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_DefMod_0" + (32 + (today + 1) % 7)), grid.GetChild(1).Find("NormalSet/LBDay").GetComponent<UILabel>().text);
			GameHost.Click("DefenseBattleDailyRewardPanel/MainPanel/BtnConfirm");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleDailyRewardPanel") == null, 10), GameHost.Dump(null));
			GameHost.Click("DefenseBattlePanel/MainPanel/BtnClose");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") == null, 10), GameHost.Dump(null));
		}

		// DEFENSE_REVIVAL_TICKET_BUY_PANEL from the lobby: one revival ticket (TicketBuy, ContentPrice 12)
		// for the diamonds its button shows.
		[Fact]
		public void DefenseRevivalTicketBuy()
		{
			GameHost.Start();
			Me().SetAsset((int)App.Enum.ASSET.DIAMOND, 1000);
			Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].SetCost("1000");
			GameHost.Click("MainPanel/Container/MenuGrp/DefenseBattle");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") != null, 10), GameHost.Dump(null));
			int tickets = J.Int(J.Child(Me().Account, "mineRevivalTicket"), "_c");
			GameHost.Click("DefenseBattlePanel/MainPanel/RevivalTicket/BtnBuy");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleRevivalTicketBuyPanel") != null, 10), GameHost.Dump(null));
			int cost = int.Parse(Text("DefenseBattleRevivalTicketBuyPanel/MainPanel/BtnBuy/LBCost"));
			GameHost.Click("DefenseBattleRevivalTicketBuyPanel/MainPanel/BtnBuy");
			Assert.True(GameHost.RunUntil(() => J.Int(J.Child(Me().Account, "mineRevivalTicket"), "_c") == tickets + 1, 10), GameHost.Dump(null));
			Assert.Equal(1000 - cost, (int)Me().Asset((int)App.Enum.ASSET.DIAMOND));
			Assert.True(cost > 0);
			if (GameHost.Find("DefenseBattleRevivalTicketBuyPanel") != null)
				GameHost.Click("DefenseBattleRevivalTicketBuyPanel/MainPanel/BtnClose");
			GameHost.Click("DefenseBattlePanel/MainPanel/BtnClose");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") == null, 10), GameHost.Dump(null));
		}

		// DEFENSE_RANK_PANEL from the lobby: with no ranking files (MineRankingAck empty) the rank tab
		// shows the empty mark and the player's own line unranked ("-", its nick); the reward tab
		// lists the MineRank tiers as rank ranges ("1", "2 ~ 10", "11 ~").
		[Fact]
		public void DefenseRankShowsOwnLineAndRewardTiers()
		{
			GameHost.Start();
			GameHost.Click("MainPanel/Container/MenuGrp/DefenseBattle");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") != null, 10), GameHost.Dump(null));
			GameHost.Click("DefenseBattlePanel/MainPanel/BtnRank");
			const string set = "DefenseBattleRankInfoPanel/MainPanel/Container/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(set + "RankSet/MyRank") != null, 10), GameHost.Dump(null));
			Assert.Equal("-", Text(set + "RankSet/MyRank/LBRank"));
			Assert.Equal(Global.Data.User.Nick ?? string.Empty, Text(set + "RankSet/MyRank/LBName"));
			Assert.NotNull(GameHost.Find(set + "RankSet/Empty"));
			GameHost.Click(set + "BtnTabRewards");
			Assert.Null(GameHost.Find(set + "RankSet"));
			UnityEngine.Transform wrap = GameHost.Find(set + "RewardSet/Wrap").transform;
			var ranks = new System.Collections.Generic.List<string>();
			for (int i = 0; i < wrap.childCount; i++)
			{
				if (wrap.GetChild(i).gameObject.activeSelf)
					ranks.Add(wrap.GetChild(i).Find("LBRank").GetComponent<UILabel>().text);
			}
			Assert.Equal(new[] { "1", "2 ~ 10", "11 ~" }, ranks);
			Assert.Equal("x1", wrap.GetChild(0).Find("Grid/Item0/LBCount").GetComponent<UILabel>().text);
			GameHost.Click("DefenseBattleRankInfoPanel/MainPanel/BtnClose");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleRankInfoPanel") == null, 10), GameHost.Dump(null));
			GameHost.Click("DefenseBattlePanel/MainPanel/BtnClose");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") == null, 10), GameHost.Dump(null));
		}

		// DEFENSE_DAILY_RANKING_REWARD_PANEL as MineRankingReward's reply opens it: one line per
		// reward, and none for a null list; its close button ends it.
		[Fact]
		public void DefenseRankRewardListsThePaidRewards()
		{
			GameHost.Start();
			var list = new App.Net.RewardList();
			list.Add(new App.Net.RewardItem { type = (int)App.Enum.REWARD_TYPE.GOLD, value = 0, count = 100 });
			list.Add(new App.Net.RewardItem { type = (int)App.Enum.REWARD_TYPE.DIAMOND, value = 0, count = 5 });
			Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.DEFENSE_DAILY_RANKING_REWARD_PANEL, new object[] { list });
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleRankRewardPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(Global.Manager.UI.Util.GetRewardString(list[0]) + "\n" + Global.Manager.UI.Util.GetRewardString(list[1]), Text("DefenseBattleRankRewardPanel/MainPanel/LBReward"));
			GameHost.Click("DefenseBattleRankRewardPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleRankRewardPanel") == null, 10), GameHost.Dump(null));
			Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.DEFENSE_DAILY_RANKING_REWARD_PANEL, new object[] { null });
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleRankRewardPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(string.Empty, Text("DefenseBattleRankRewardPanel/MainPanel/LBReward"));
			GameHost.Click("DefenseBattleRankRewardPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleRankRewardPanel") == null, 10), GameHost.Dump(null));
		}
	}
}
