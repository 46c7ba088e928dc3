using App.Enum;
using GameServer;
using Xunit;

namespace Game.Tests
{
	/// <summary>The capsule kingdom and defense battle jobs as the Player drives them from the main screen.</summary>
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

		/// <summary>The party level on the server and as the client read it at login (the menu unlock reads it).</summary>
		static void PartyLv(int lv)
		{
			Me().Account["partyLv"] = lv;
			((App.Net.Account)typeof(App.Data.User).GetField("account", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Global.Data.User)).partyLv = lv;
			Global.Manager.UI.Panel.SetStageInfo(Global.Data.User.Stage);
		}

		/// <summary>The last cleared kingdom stage; the kingdom (server and client) is read again from it.</summary>
		static void KingdomStage(int cleared)
		{
			Me().Account["capsuleKingdomStage"] = cleared;
			((System.Collections.IDictionary)Me().Account).Remove("kingdom");
			Global.Data.User.KingdomInfo = null;
		}

		// At KingdomOpenLevel the menu opens the kingdom (KingdomGet); a hero is put in the
		// party, the stage is confirmed (KingdomBegin), the CapsuleKingdom scene fights the boss and
		// KingdomClear pays the base reward and moves the account to the next stage.
		[Fact]
		public void CapsuleKingdomStageIsFoughtAndCleared()
		{
			GameHost.Start();
			int lv = Global.Data.User.PartyLv;
			int cleared = J.Int(Me().Account, "capsuleKingdomStage");
			PartyLv(100);
			KingdomStage(0);
			try
			{
				GameHost.Click("MainPanel/Container/MenuGrp/CapsuleKingdom");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("CKPanel/Anchor_CtMid/GOContainer_Left") != null, 10), GameHost.Dump(null));
				int stage = 1;
				System.Numerics.BigInteger diamonds = Me().Asset((int)ASSET.DIAMOND);
				GameHost.Click("CKPanel/Anchor_CtMid/GOContainer_Left/GOPartyEditBtn");
				GameHost.Click("CKPartyListPanel/GOCharGrid/NMCKPartyListItem");
				GameHost.Click("CKPartyListPanel/GOBtnConfirm");
				Assert.Null(GameHost.Find("CKPanel/Anchor_CtMid/GOContainer_Right/GOCKBattleBtn/SPBattleBtnDeactivate"));
				GameHost.Click("CKPanel/Anchor_CtMid/GOContainer_Right/GOCKBattleBtn");
				Assert.Equal(Global.Manager.UI.Util.UIText("UI_Kindom_5") + " " + stage, Text("CKRewardConfirmPanel/TitleNormal/LBStage"));
				GameHost.Click("CKRewardConfirmPanel/GOStartRaidBtn");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("CKResultPanel") != null, 400), GameHost.Dump(null));
				Assert.Equal(Global.Manager.UI.Util.UIText("UI_Kindom_9"), Text("CKResultPanel/LBClear"));
				// One random reward (the reward's one type-2 row): one of the three slots shows, the others are hidden.
				UnityEngine.Transform slots = GameHost.Find("CKResultPanel/GOReward/GORewardItemGrid").transform;
				int shown = 0;
				for (int i = 0; i < slots.childCount; i++)
					shown += slots.GetChild(i).gameObject.activeSelf ? 1 : 0;
				Assert.Equal(1, shown);
				Assert.Equal(stage, J.Int(Me().Account, "capsuleKingdomStage"));
				Assert.Equal(diamonds + 10, Me().Asset((int)ASSET.DIAMOND));
				// Back on the stage the lobby opens again (stackPanel) at the next stage.
				GameHost.Click("CKResultPanel/GOQuitBtnGrp");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("CKPanel/Anchor_CtMid/GOContainer_Left") != null && GameHost.Find("MainPanel") != null, 120), GameHost.Dump(null));
				Assert.Equal((stage + 1).ToString(), Text("CKPanel/Anchor_CtMid/GOContainer_Left/BossNormal/LBLevel"));
				GameHost.Click("CKPanel/Anchor_CtMid/GOCloseBtn");
			}
			finally
			{
				PartyLv(lv);
				KingdomStage(cleared);
			}
		}

		// Fail and heal: the stage 3 boss wipes the party; KingdomFail keeps the fallen
		// hero at hp 0 and the result shows the loss with the stage unchanged. The party panel's
		// recover mode heals the hero for Kingdom_Heal_Cost diamonds (KingdomCureCharacter), not
		// by an ad (none to watch).
		[Fact]
		public void KingdomFailKeepsTheFallenHeroUntilHealed()
		{
			GameHost.Start();
			int lv = Global.Data.User.PartyLv;
			int cleared = J.Int(Me().Account, "capsuleKingdomStage");
			PartyLv(100);
			KingdomStage(2);
			HoldDiamonds(5);
			try
			{
				GameHost.Click("MainPanel/Container/MenuGrp/CapsuleKingdom");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("CKPanel/Anchor_CtMid/GOContainer_Left") != null, 10), GameHost.Dump(null));
				GameHost.Click("CKPanel/Anchor_CtMid/GOContainer_Left/GOPartyEditBtn");
				GameHost.Click("CKPartyListPanel/GOCharGrid/NMCKPartyListItem");
				GameHost.Click("CKPartyListPanel/GOBtnConfirm");
				GameHost.Click("CKPanel/Anchor_CtMid/GOContainer_Right/GOCKBattleBtn");
				GameHost.Click("CKRewardConfirmPanel/GOStartRaidBtn");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("CKResultPanel") != null, 400), GameHost.Dump(null));
				Assert.Equal(Global.Manager.UI.Util.UIText("UI_Kindom_10"), Text("CKResultPanel/LBClear"));
				Assert.Equal(2, J.Int(Me().Account, "capsuleKingdomStage"));
				LitJson.JsonData hero = J.Child(Me().Account, "kingdom")["characters"][0];
				Assert.Equal("0", hero["hpRatio"].ToString());
				GameHost.Click("CKResultPanel/GOQuitBtnGrp");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("CKPanel/Anchor_CtMid/GOContainer_Left") != null && GameHost.Find("MainPanel") != null, 120), GameHost.Dump(null));

				GameHost.Click("CKPanel/Anchor_CtMid/GOContainer_Left/GOPartyEditBtn");
				GameHost.Click("CKPartyListPanel/BtnRecoverMode");
				GameHost.Click("CKPartyListPanel/GOCharGrid/NMCKPartyListItem");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("CKHealBuyPanel") != null, 10), GameHost.Dump(null));
				Assert.Equal("1", Text("CKHealBuyPanel/BtnGems/LBCost"));
				// The ad heal: the ad network has no ad, so the no-ad notice shows and nothing heals.
				GameHost.Click("CKHealBuyPanel/BtnAds");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("FreeADPanel") != null, 10), GameHost.Dump(null));
				Assert.Equal("0", hero["hpRatio"].ToString());
				GameHost.Click("FreeADPanel/MainPanel/GOQuiteBtn");
				GameHost.Click("CKHealBuyPanel/BtnGems");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("CKHealBuyPanel") == null, 10), GameHost.Dump(null));
				Assert.Equal(4, Me().Asset((int)ASSET.DIAMOND));
				Assert.Equal("1", hero["hpRatio"].ToString());
				Assert.Null(GameHost.Find("CKPartyListPanel/GOCharGrid/NMCKPartyListItem/GODeadGrp"));
				GameHost.Click("CKPartyListPanel/GOCloseBtn");
				GameHost.Click("CKPanel/Anchor_CtMid/GOCloseBtn");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("CKPanel") == null && GameHost.Find("CKPartyListPanel") == null, 10), GameHost.Dump(null));
			}
			finally
			{
				PartyLv(lv);
				KingdomStage(cleared);
			}
		}

		// CKPanel: the reward slots are spun again for ContentPrice[13].PriceMax diamonds (KingdomReset);
		// then, short of that, the reset button is covered and does nothing.
		[Fact]
		public void KingdomRewardRespinCostsDiamonds()
		{
			GameHost.Start();
			int lv = Global.Data.User.PartyLv;
			int cleared = J.Int(Me().Account, "capsuleKingdomStage");
			PartyLv(100);
			KingdomStage(0);
			HoldDiamonds(50);
			try
			{
				GameHost.Click("MainPanel/Container/MenuGrp/CapsuleKingdom");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("CKPanel/Anchor_CtMid/GOContainer_Left") != null, 10), GameHost.Dump(null));
				const string reset = "CKPanel/Anchor_CtMid/GOContainer_Right/GORewardResetBtn";
				Assert.Equal("50", Text(reset + "/LBRewardResetCost"));
				Assert.Null(GameHost.Find(reset + "/LBRewardResetCover"));
				GameHost.Click(reset);
				Assert.True(GameHost.RunUntil(() => Me().Asset((int)ASSET.DIAMOND) == 0 && GameHost.Find("SmallConnectPanel") == null, 30), GameHost.Dump(null));
				Assert.Equal(J.Child(Me().Account, "kingdom")["rewards"].ToJson(), LitJson.JsonMapper.ToJson(Global.Data.User.KingdomInfo.rewards));
				Assert.NotNull(GameHost.Find(reset + "/LBRewardResetCover"));
				GameHost.Click(reset);
				GameHost.Wait(1);
				Assert.Equal(0, Me().Asset((int)ASSET.DIAMOND));
				GameHost.Click("CKPanel/Anchor_CtMid/GOCloseBtn");
			}
			finally
			{
				PartyLv(lv);
				KingdomStage(cleared);
			}
		}

		// The menu opens the lobby with the account's tickets (MineWaveGet); an entry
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
