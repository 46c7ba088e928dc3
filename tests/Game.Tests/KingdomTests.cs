using App.Enum;
using GameServer;
using Xunit;

namespace Game.Tests
{
	/// <summary>The capsule kingdom and defense battle jobs (issue 21) as the Player drives them from the main screen.</summary>
	[Collection("Game")]
	public class KingdomTests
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

		/// <summary>The account holds this many diamonds (on the server and as the client shows them).</summary>
		static void HoldDiamonds(int count)
		{
			Me().SetAsset((int)ASSET.DIAMOND, count);
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost(count.ToString());
		}

		static string Text(string path)
		{
			return GameHost.Find(path).GetComponent<UILabel>().text;
		}

		// Job 31: the menu opens the lobby with the account's tickets (MineWaveGet); an entry
		// ticket bought there costs ContentPrice[11].Price diamonds and shows at once.
		[Fact]
		public void DefenseLobbyAndTicketBuy()
		{
			GameHost.Start();
			HoldDiamonds(1000);
			GameHost.Click("MainPanel/Container/MenuGrp/DefenseBattle");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") != null, 10), GameHost.Dump(null));
			int tickets = J.Int(J.Child(Me().Account, "mineTicket"), "_c");
			Assert.Equal(tickets + "/5", Text("DefenseBattlePanel/MainPanel/EnterTicket/LBAmount"));
			// No party yet: the battle button is covered.
			Assert.NotNull(GameHost.Find("DefenseBattlePanel/MainPanel/BtnGoBattle/Disabled"));

			System.Numerics.BigInteger diamonds = Me().Asset((int)ASSET.DIAMOND);
			GameHost.Click("DefenseBattlePanel/MainPanel/EnterTicket/BtnBuy");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleEnterTicketBuyPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal("10", Text("DefenseBattleEnterTicketBuyPanel/MainPanel/BtnBuy/LBCost"));
			GameHost.Click("DefenseBattleEnterTicketBuyPanel/MainPanel/BtnBuy");
			Assert.True(GameHost.RunUntil(() => Text("DefenseBattlePanel/MainPanel/EnterTicket/LBAmount") == (tickets + 1) + "/5", 10), GameHost.Dump(null));
			Assert.Equal(diamonds - 10, Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal("20", Text("DefenseBattleEnterTicketBuyPanel/MainPanel/BtnBuy/LBCost"));
			GameHost.Click("DefenseBattleEnterTicketBuyPanel/MainPanel/BtnClose");
			GameHost.Click("DefenseBattlePanel/MainPanel/BtnClose");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") == null, 10), GameHost.Dump(null));
		}
	}
}
