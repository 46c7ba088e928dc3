using App.Enum;
using Xunit;

namespace Game.Tests
{
	/// <summary>The PvP jobs from the main screen's PvP menu.</summary>
	[Collection("Game")]
	public class PvPTests
	{
		const string Lobby = "PvPInfoPanel/MainPanel/";

		static void OpenLobby()
		{
			GameHost.Start();
			if (GameHost.Find("PvPInfoPanel") == null)
				GameHost.Click("MainPanel/Container/MenuGrp/PvP");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Lobby + "ContentTitleGrp") != null, 5), GameHost.Dump(null));
		}

		// The lobby opens on its description with the tickets; the deck tab lists the heroes,
		// a tap puts one in the team and the save sends it (PvPTeamSet), which the account keeps.
		[Fact]
		public void PvPLobbySavesTheTeamChosenOnTheDeckTab()
		{
			OpenLobby();
			Assert.Equal("5/5", HeroTests.Text(Lobby + "ContentDescGrp/LBAddTicket"));

			GameHost.Click(Lobby + "BtnGrp/GOSwapGrp/GODeckBtn");
			GameHost.Wait(0.5f);
			Assert.NotNull(GameHost.Find(Lobby + "BtnGrp/GOSwapGrp/GODeckBtn/SelectedBg"));
			Assert.Equal("", HeroTests.Text(Lobby + "ContentDeckGrp/GOItemGrid/1/LBDeckState"));
			GameHost.Click(Lobby + "ContentDeckGrp/GOItemGrid/1/GOChangeBtn");
			Assert.NotNull(GameHost.Find(Lobby + "ContentDeckGrp/GOItemGrid/1/SPCheck"));
			GameHost.Click(Lobby + "ContentDeckGrp/GOSaveBtn");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.PvP.team.Count == 1, 5), GameHost.Dump(null));
			Assert.Equal(1, Global.Data.User.PvP.team[0]);
			Assert.Equal("[1]", HeroTests.Me().Account["pvp"]["team"].ToJson());

			// The team keeps at least one hero: a second tap does not take the last one out.
			GameHost.Click(Lobby + "ContentDeckGrp/GOItemGrid/1/GOChangeBtn");
			Assert.NotNull(GameHost.Find(Lobby + "ContentDeckGrp/GOItemGrid/1/SPCheck"));
			GameHost.Click(Lobby + "BtnGrp/GOCloseBtn");
			GameHost.Wait(1);
		}
	
		// The start button (tickets left) asks for an opponent (PvPNextGet); the next stage
		// load goes to the PvP scene, whose start (PvPGameStart) spends a ticket and opens the HUD; the end
		// (PvPGameEnd) shows the result and the record keeps it.
		[Fact]
		public void PvPStartFindsAnOpponentAndPlaysTheMatch()
		{
			GameHost.Start();
			HeroTests.Me().Account["pvp"]["team"] = LitJson.JsonMapper.ToObject("[1]");
			Global.Data.User.SetPvPTeam(new System.Collections.Generic.List<int> { 1 });
			int tickets = Global.Data.User.PvPTicket.Count;

			GameHost.Click("MainPanel/Container/PvPBtnGrp/GOPvPStartGrp");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.pvpNext != null, 5), GameHost.Dump(null));
			Assert.True(GameHost.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "PvP", 120), GameHost.Dump(null));
			Assert.True(GameHost.RunUntil(() => Global.Data.User.pvpInfo != null, 5));
			Assert.Equal(tickets - 1, Global.Data.User.PvPTicket.Count);
			Assert.Equal(tickets - 1, (int)HeroTests.Me().Account["pvpTicket"]["_c"]);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PvPMainPanel") != null, 5), GameHost.Dump(null));
			// Rage: a charge spent on the hero comes back after one frame longer than two recovery
			// periods (PvP_Rage_Recover 1 s), as after a busy device.
			App.Game.PvP match = (App.Game.PvP)Global.Manager.Battle.Now;
			Assert.True(GameHost.RunUntil(() => match.State == STAGE_STATE.BATTLE && match.RageCount == 1, 30), GameHost.Dump(null));
			GameHost.Wait(0.1f);
			GameHost.Click("PvPMainPanel/GOPartyGrp/1/GOFaceIconGrp");
			Assert.Equal(0, match.RageCount);
			GameHost.LongFrame(3);
			Assert.True(GameHost.RunUntil(() => match.RageCount == 1, 5), "the spent rage charge did not come back");

			// The match ends (PvPGameEnd) in the result panel; its quit button goes back to the stage.
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PvPResultPanel") != null, 240), GameHost.Dump(null));
			LitJson.JsonData pvp = HeroTests.Me().Account["pvp"];
			Assert.Equal(1, (int)pvp["win"] + (int)pvp["lose"] + (int)pvp["tie"]);
			// The player's team has its stat bonuses, the opponent's copy none (AccountLv PvP adjusts): a win.
			Assert.Equal(1, (int)pvp["win"]);
			Assert.Equal(Global.Data.User.PvP.win + Global.Data.User.PvP.lose + Global.Data.User.PvP.tie, 1);
			GameHost.Click("PvPResultPanel/GOQuitBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel") != null, 10), GameHost.Dump(null));
			// The match paid time on the x3 speed buff: the other tests run at speed 1.
			ShopTests.NoSpeedBuff();
		}
	

		// Tickets (PvPTicketBuyPanel, from the lobby): too few diamonds covers the buy button; with
		// diamonds one ticket costs the price shown (ContentPrice 2's Price, PriceInc more for each
		// buy of the day) and the account holds one more; the next buy shows and costs PriceInc more.
		[Fact]
		public void PvPTicketsCostDiamonds()
		{
			const string Buy = "PvPTicketBuyPanel/MainPanel/";
			OpenLobby();
			if (GameHost.Find(Lobby + "ContentDescGrp") == null)
				GameHost.Click(Lobby + "BtnGrp/GOSwapGrp/GOInfoBtn");
			var diamonds = HeroTests.Me().Asset((int)ASSET.DIAMOND);
			HeroTests.Give(ASSET.DIAMOND, 0);
			int tickets = Global.Data.User.PvPTicket._c;
			GameHost.Click(Lobby + "ContentDescGrp/GOAddTicketBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Buy + "GOBuyBtnGrp") != null, 5), GameHost.Dump(null));
			Assert.NotNull(GameHost.Find(Buy + "GOBuyBtnGrp/GOBuyBtnCover"));
			GameHost.Click(Buy + "GOBuyBtnGrp");
			GameHost.Wait(1);
			Assert.Equal(tickets, Global.Data.User.PvPTicket._c);
			GameHost.Click(Buy + "GOCloseBtnGrp");
			GameHost.Wait(1);

			HeroTests.Give(ASSET.DIAMOND, 100);
			GameHost.Click(Lobby + "ContentDescGrp/GOAddTicketBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Buy + "GOBuyBtnGrp/GOBuyBtnCover") == null, 5), GameHost.Dump(null));
			int cost = Global.Manager.UI.Data.PvP.ticketCost;
			Assert.Equal(cost.ToString(), HeroTests.Text(Buy + "GOBuyBtnGrp/LBCost"));
			GameHost.Click(Buy + "GOBuyBtnGrp");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.PvPTicket._c == tickets + 1, 5), GameHost.Dump(null));
			Assert.Equal(tickets + 1, (int)HeroTests.Me().Account["pvpTicket"]["_c"]);
			Assert.Equal((100 - cost).ToString(), HeroTests.Me().Asset((int)ASSET.DIAMOND).ToString());
			Assert.Equal((100 - cost).ToString("n0"), HeroTests.Text(Buy + "LBCostGrpcost"));
			GameHost.Click(Buy + "GOCloseBtnGrp");
			GameHost.Wait(1);

			var price = Table.Manager.Inst.Reader.ContentPrice[2];
			GameHost.Click(Lobby + "ContentDescGrp/GOAddTicketBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Buy + "GOBuyBtnGrp/GOBuyBtnCover") == null, 5), GameHost.Dump(null));
			int next = (int)System.Math.Min(cost + price.PriceInc, price.PriceMax);
			Assert.Equal(next.ToString(), HeroTests.Text(Buy + "GOBuyBtnGrp/LBCost"));
			GameHost.Click(Buy + "GOBuyBtnGrp");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.PvPTicket._c == tickets + 2, 5), GameHost.Dump(null));
			Assert.Equal((100 - cost - next).ToString(), HeroTests.Me().Asset((int)ASSET.DIAMOND).ToString());
			GameHost.Click(Buy + "GOCloseBtnGrp");
			GameHost.Click(Lobby + "BtnGrp/GOCloseBtn");
			HeroTests.Give(ASSET.DIAMOND, (long)diamonds);
			GameHost.Wait(1);
		}
	

		/// <summary>
		/// A match from the main screen's start button, ended in the PvP scene by the game's own end
		/// (its units' hp as the dead leave them: every opponent down for a win, every hero for a
		/// loss); gives the result panel's point change and rank.
		/// </summary>
		static string[] Match(bool win)
		{
			GameHost.Click("MainPanel/Container/PvPBtnGrp/GOPvPStartGrp");
			Assert.True(GameHost.RunUntil(() => Global.Manager.Battle.Now is App.Game.PvP && ((App.Game.PvP)Global.Manager.Battle.Now).State == STAGE_STATE.BATTLE, 120), GameHost.Dump(null));
			App.Game.PvP pvp = (App.Game.PvP)Global.Manager.Battle.Now;
			var side = win ? pvp.Info.opponent : pvp.Info.player;
			foreach (string key in new System.Collections.Generic.List<string>(side.Keys))
				side[key] = "0";
			pvp.State = win ? STAGE_STATE.END : STAGE_STATE.FAIL;

			Assert.True(GameHost.RunUntil(() => GameHost.Find("PvPResultPanel") != null, 30), GameHost.Dump(null));
			string[] shown = { HeroTests.Text("PvPResultPanel/LBPointCnt"), HeroTests.Text("PvPResultPanel/LBNowRank") };
			GameHost.Click("PvPResultPanel/GOQuitBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel") != null, 10), GameHost.Dump(null));
			return shown;
		}

		// The match's result: a win gains points by the Elo rule against the opponent's
		// (here the player's own: +16) and a loss takes them; the ranking is the place among the
		// stored accounts' points (another account holds 10), and the box is the PvPReward row's of
		// the league and that place.
		[Fact]
		public void PvPWinAndLossMovePointsAndRanking()
		{
			GameHost.Start();
			string record = HeroTests.Me().Account["pvp"].ToJson();
			HeroTests.Me().Account["pvp"]["team"] = LitJson.JsonMapper.ToObject("[1]");
			HeroTests.Me().Account["pvp"]["points"] = 0;
			Global.Data.User.SetPvPTeam(new System.Collections.Generic.List<int> { 1 });
			HeroTests.Me().Account["pvpTicket"]["_c"] = 5;
			Global.Data.User.PvPTicket._c = 5;
			GameServer.Player rival = GameHost.Server.Store.Create();
			rival.Account["pvp"]["points"] = 10;
			int boxes = GameServer.J.Int(HeroTests.Me().Map("boxInven"), "11");

			string[] won = Match(true);
			Assert.Equal(16, (int)HeroTests.Me().Account["pvp"]["points"]);
			Assert.Equal("+16", won[0]);
			Assert.Equal("UI_PVP_012:1 (▲ 1) ", won[1]);
			Assert.Equal(boxes + 1, (int)HeroTests.Me().Map("boxInven")["11"]);

			string[] lost = Match(false);
			Assert.Equal(0, (int)HeroTests.Me().Account["pvp"]["points"]);
			Assert.Equal("-16", lost[0]);
			Assert.Equal("UI_PVP_012:2 (▼ 1) ", lost[1]);
			rival.Account["pvp"]["points"] = 0;
			HeroTests.Me().Account["pvp"] = LitJson.JsonMapper.ToObject(record);
			Global.Data.User.PvP.Set(Core.Utils.NJson.Decode<App.Net.PvP>(record));
			HeroTests.Me().Account["pvpTicket"]["_c"] = 5;
			Global.Data.User.PvPTicket._c = 5;
		}

		// Rank and reward tabs: no match played yet shows "-" and hides the own reward row; the reward
		// list holds the PvPReward rows of the player's league with their coins, gems and boxes. Once
		// played, both show the player's place among the stored accounts' points (RankDataGet).
		[Fact]
		public void PvPRankAndRewardTabsShowThePlaceOncePlayed()
		{
			GameHost.Start();
			string record = HeroTests.Me().Account["pvp"].ToJson();
			foreach (string field in new[] { "win", "lose", "tie" })
				HeroTests.Me().Account["pvp"][field] = 0;
			OpenLobby();
			GameHost.Click(Lobby + "BtnGrp/GOSwapGrp/GORankBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Lobby + "ContentRankGrp/GOMyRank") != null, 5), GameHost.Dump(null));
			Assert.Equal("-", HeroTests.Text(Lobby + "ContentRankGrp/GOMyRank/LBRanking"));
			Assert.Equal("UI_PVP_009", HeroTests.Text(Lobby + "ContentTitleGrp/LBContentTitle"));

			GameHost.Click(Lobby + "BtnGrp/GOSwapGrp/GORewardBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Lobby + "ContentRewardInfoGrp/GOItemGrid") != null, 5), GameHost.Dump(null));
			GameHost.Wait(0.5f);
			Assert.Null(GameHost.Find(Lobby + "ContentRewardInfoGrp/GOMyReward"));
			UnityEngine.Transform grid = GameHost.Find(Lobby + "ContentRewardInfoGrp/GOItemGrid").transform;
			int shown = 0;
			foreach (UnityEngine.Transform item in grid)
				shown += item.gameObject.activeSelf ? 1 : 0;
			Assert.Equal(3, shown);
			Assert.Equal("X 300", grid.GetChild(0).Find("GOReward_1/LBCost_1").GetComponent<UILabel>().text);
			Assert.Equal("X 3", grid.GetChild(0).Find("GOReward_3/LBCost_3").GetComponent<UILabel>().text);
			Assert.False(grid.GetChild(0).Find("GOReward_4").gameObject.activeSelf);
			GameHost.Click(Lobby + "BtnGrp/GOCloseBtn");
			GameHost.Wait(1);

			HeroTests.Me().Account["pvp"]["win"] = 1;
			HeroTests.Me().Account["pvp"]["points"] = 1000;
			OpenLobby();
			GameHost.Click(Lobby + "BtnGrp/GOSwapGrp/GORankBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Lobby + "ContentRankGrp/GOMyRank") != null, 5), GameHost.Dump(null));
			Assert.Equal("1", HeroTests.Text(Lobby + "ContentRankGrp/GOMyRank/LBRanking"));
			GameHost.Click(Lobby + "BtnGrp/GOSwapGrp/GORewardBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Lobby + "ContentRewardInfoGrp/GOMyReward") != null, 5), GameHost.Dump(null));
			Assert.Equal("1", HeroTests.Text(Lobby + "ContentRewardInfoGrp/GOMyReward/LBRanking"));
			// The lobby opens again on the tab it closed on: back to its description.
			GameHost.Click(Lobby + "BtnGrp/GOSwapGrp/GOInfoBtn");
			GameHost.Click(Lobby + "BtnGrp/GOCloseBtn");
			HeroTests.Me().Account["pvp"] = LitJson.JsonMapper.ToObject(record);
			GameHost.Wait(1);
		}
	}
}
