using System.Text.RegularExpressions;
using App.Enum;
using Core.BigInt;
using GameServer;
using LitJson;
using Xunit;

namespace Game.Tests
{
	/// <summary>The main-screen jobs (issue 14): the idle stage battle, rage and hero level-up.</summary>
	[Collection("Game")]
	public class MainScreenTests
	{
		const string HeroBtn = "MainPanel/Container/CharInfoBtnGrp/1";

		/// <summary>The main screen (GameHost.Start) with its pop-ups closed and its battle running.</summary>
		static void MainScreen()
		{
			GameHost.Start();
			Global.Manager.UI.Panel.CloseAllSubPanel();
			Assert.True(GameHost.RunUntil(() => Global.Manager.Battle.Now.Mode == GAME_MODE.SCENARIO && Global.Manager.Battle.Now.State == STAGE_STATE.BATTLE, 120), "no main screen battle:\n" + GameHost.Dump(null));
		}

		static BigInteger Gold()
		{
			return Global.Data.User.Assets[ASSET.GOLD].Value;
		}

		/// <summary>The same gold on the account and on the client (as after a sync).</summary>
		static void SetGold(long value)
		{
			GameHost.Account.SetAsset((int)ASSET.GOLD, value);
			Global.Data.User.Assets[ASSET.GOLD].SetCost(value.ToString());
		}

		// Job 4: the hero fights the stage's monsters on its own; a clear loads the next stage
		// (shown on the asset panel), and every ScenarioEndDelay clears the end request tells the
		// server, which stores the next stage.
		[Fact]
		public void IdleBattleClearsStagesAndTheEndRequestStoresTheStage()
		{
			MainScreen();
			// A whole stage from its start: the stage running now may already have lost its monsters.
			int first = Global.Data.User.Stage;
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Stage != first && Global.Manager.Battle.Now.State == STAGE_STATE.BATTLE, 120), "no next stage:\n" + GameHost.Dump(null));
			int stage = Global.Data.User.Stage;
			BigInteger gold = Gold();

			Assert.True(GameHost.RunUntil(() => Global.Data.User.Stage > stage, 120), "no stage cleared:\n" + GameHost.Dump(null));
			Assert.Matches(new Regex("\n +NormalStageSet\n +Stage \"" + Global.Data.User.Stage + "\"\n"), GameHost.Dump("AssetPanel"));
			Assert.True(Gold() > gold, "no gold from the fallen monsters");

			Assert.True(GameHost.RunUntil(() => J.Int(GameHost.Account.Account, "stage") > stage, 400), "no stage end request reached the server");
		}

		// Job 5: a tap on the hero's button levels the hero up, takes the cost shown on the button
		// and shows the new level; the level reaches the server with the next gold sync.
		[Fact]
		public void TapOnTheHeroButtonLevelsUpAndTheSyncStoresTheLevel()
		{
			MainScreen();
			SetGold(1000);
			App.Data.PC pc = Global.Data.User.PC[1];
			int level = pc.Level;
			BigInteger cost = Global.Manager.Battle.Now.GetLevelUpCost(1, level);

			GameHost.Click(HeroBtn);
			Assert.True(GameHost.RunUntil(() => pc.Level > level, 5), "no level-up:\n" + GameHost.Dump(HeroBtn));
			Assert.Equal(level + 1, pc.Level);
			Assert.Matches(new Regex("\n +LevGrp\n +Label \"" + (level + 1) + "\"\n"), GameHost.Dump(HeroBtn));
			Assert.True(Gold() < new BigInteger(1000) - cost + new BigInteger(1), "the cost was not taken: " + Gold());

			Assert.True(GameHost.RunUntil(() => J.Int(GameHost.Account.Map("characters")["1"], "level") == level + 1, 400), "the level did not reach the server");
		}

		// A tap without the gold for the next level changes nothing.
		[Fact]
		public void TapWithoutGoldKeepsTheLevel()
		{
			MainScreen();
			App.Data.PC pc = Global.Data.User.PC[1];
			int level = pc.Level;
			SetGold(0);
			GameHost.Click(HeroBtn);
			GameHost.Wait(1);
			Assert.Equal(level, pc.Level);
		}

		// Job 4, rage: with a charge, the rage button puts the heroes in rage mode, spends the
		// charge and tells the server.
		[Fact]
		public void RageButtonPutsTheHeroesInRageMode()
		{
			MainScreen();
			J.Child(GameHost.Account.Account, "rage")["count"] = 1;
			Global.Data.User.Rage.count = 1;
			Assert.True(GameHost.RunUntil(() => Global.Manager.Battle.Scenario.State == STAGE_STATE.BATTLE, 60), "no battle: " + Global.Manager.Battle.Scenario.State + "\n" + GameHost.Dump(null));
			App.Game.Scenario game = Global.Manager.Battle.Scenario;
			int count = game.RageCount;

			GameHost.Click("AssetPanel/Container/RageGrp/RageBtnGrp");
			Assert.True(game.RemainRageTime > 0f);
			Assert.True(game.GetUnitList(UNIT_GROUP.PLAYER)[0].RageMode);
			Assert.Equal(count - 1, Global.Data.User.Rage.count);
			Assert.True(GameHost.RunUntil(() => J.Int(GameHost.Account.Account["rage"], "count") == 0, 5), "the server kept the charge");
		}
	
		// Job 4, speed: at speed 1 the speed button opens the game-speed shop with its boosts
		// (Shop rows of Type 11) and their diamond price; its close button shuts it.
		[Fact]
		public void SpeedButtonAtSpeedOneOpensTheSpeedShop()
		{
			MainScreen();
			GameHost.Click("MainPanel/Container/LTGrp/GameSpd");
			string shop = GameHost.Dump("GameSpdSalePanel");
			Assert.Matches(new Regex("\n +LBLFTitle \"Shop_Speed_2x\"\n"), shop);
			Assert.Matches(new Regex("\n +LBLFTitle \"Shop_Speed_3x\"\n"), shop);
			Assert.Matches(new Regex("\n +LBSaleCost \"100\"\n"), shop);
			Close("GameSpdSalePanel/MainPanel/GOCloseBtnGrp", "GameSpdSalePanel");
		}

		/// <summary>The best stage on the account and on the client (as after the clears).</summary>
		static void SetNowMax(int stage)
		{
			GameHost.Account.Account["nowMax"] = stage;
			var account = (App.Net.Account)typeof(App.Data.User).GetField("account", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Global.Data.User);
			account.nowMax = stage;
		}

		/// <summary>Return from the main screen with the best stage at REBORN_MIN_STAGE - 1.</summary>
		static string Return()
		{
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnedPanel") == null && GameHost.Find("ReturnPanel") == null, 5));
			SetNowMax(Global.Info.RebornMinStage - 1);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel/Container/RBBtnGrp/ReturnBtn") != null, 120), "no return button");
			GameHost.Click("MainPanel/Container/RBBtnGrp/ReturnBtn");
			Assert.NotNull(GameHost.Find("ReturnPanel"));
			string karma = GameHost.Find("ReturnPanel/MainPanel/LBTitleRewardCostInfo").GetComponent<UILabel>().text;
			GameHost.Click("ReturnPanel/MainPanel/BtnGrp/GORetrunBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnedPanel") != null, 60), "no returned panel:\n" + GameHost.Dump(null));
			return karma;
		}

		// Job 7: once the best stage reaches REBORN_MIN_STAGE the return button shows; its panel's
		// return sends the stage begin and the rebirth: karma on the account, back to stage 1 with
		// the heroes at level 1, and the returned panel shows the karma earned.
		[Fact]
		public void ReturnFromTheMainScreenRebornsWithKarma()
		{
			MainScreen();
			int reborn = J.Int(GameHost.Account.Account["reborn"], "count");
			string karma = Return();

			Assert.Equal(reborn + 1, J.Int(GameHost.Account.Account["reborn"], "count"));
			Assert.Equal(1, J.Int(GameHost.Account.Account, "stage"));
			Assert.Equal(1, J.Int(GameHost.Account.Map("characters")["1"], "level"));
			Assert.True(GameHost.Account.Asset((int)ASSET.KARMA) > 0);
			Assert.Equal(" + " + GameHost.Find("ReturnedPanel/MainPanel/GONomalGrp/RewardGrp/CostGrp/Label").GetComponent<UILabel>().text, karma);
			Assert.Equal(1, Global.Data.User.Stage);

			Close("ReturnedPanel/MainPanel/GONomalGrp/BtnGrp/ConfirmBtnGrp", "ReturnedPanel");
		}

		/// <summary>Taps a panel's close or confirm button and lets the panel's closing run out.</summary>
		static void Close(string button, string panel)
		{
			GameHost.Click(button);
			Assert.True(GameHost.RunUntil(() => GameHost.Find(panel) == null, 5), panel + " still open");
		}

		// Job 9: the battery saver (shown from the first rebirth on) covers the screen with the
		// clock and the stage; swiping the slider past the middle unlocks it.
		[Fact]
		public void BlackoutButtonLocksTheScreenUntilSwiped()
		{
			MainScreen();
			const string btn = "AssetPanel/Container/UtilGrp/BlackoutBtnGrp";
			if (GameHost.Find(btn) == null)
			{
				Return();
				Close("ReturnedPanel/MainPanel/GONomalGrp/BtnGrp/ConfirmBtnGrp", "ReturnedPanel");
			}
			Assert.True(GameHost.RunUntil(() => GameHost.Find(btn) != null, 10), "no blackout button:\n" + GameHost.Dump("AssetPanel"));
			GameHost.Click(btn);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("BlackoutPanel/MainPanel/StageGrp/StageLabel") != null
				&& GameHost.Find("BlackoutPanel/MainPanel/StageGrp/StageLabel").GetComponent<UILabel>().text == Global.Data.User.Stage.ToString(), 5), "no lock screen:\n" + GameHost.Dump("BlackoutPanel"));

			// The finger lets go of the slider past the middle (NGUI's drag end on the slider).
			UnityEngine.GameObject slider = GameHost.Find("BlackoutPanel/MainPanel/SliderGrp/Slider");
			slider.GetComponent<App.UI.UISwipe>().value = 0.6f;
			typeof(App.UI.UISwipe).GetMethod("OnDragEnd", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(slider.GetComponent<App.UI.UISwipe>(), null);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("BlackoutPanel") == null, 5), "still locked");
		}

		// Job 6: a stage begin after OFFLINE_REWARD_DELAY away brings the offline reward panel with
		// the gold earned; its diamond bonus doubles the gold on the account.
		[Fact]
		public void OfflineRewardShowsAfterAPauseAndTheBonusDoublesIt()
		{
			MainScreen();
			GameHost.Account.SetAsset((int)ASSET.DIAMOND, 1000);
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost("1000");
			GameHost.Account.Account["lastStage"] = Call.Now() - 3600;
			// A level-up changes the party's hp, so the next stage load sends a begin even while
			// the hero keeps losing (losses send no end request).
			SetGold(1000000000000);
			GameHost.Click(HeroBtn);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("OfflineRewardPanel") != null, 400), "no offline reward panel");
			JsonData reward = GameHost.Account.Account["offReward"];
			Assert.InRange(J.Int(reward, "offTime"), 3600, 3700);
			Assert.Equal(new BigInteger(J.Str(reward["golds"])).ToDisplay(), GameHost.Find("OfflineRewardPanel/MainPanel/NormalGrp/LBGold").GetComponent<UILabel>().text);
			System.Numerics.BigInteger gold = GameHost.Account.Asset((int)ASSET.GOLD);

			Close("OfflineRewardPanel/MainPanel/NormalGrp/GOGoldBonusBtn", "OfflineRewardPanel");
			Assert.True(GameHost.RunUntil(() => !J.Has(GameHost.Account.Account, "offReward"), 5), "no double request");
			Assert.Equal(gold + J.Big(J.Str(reward["golds"])), GameHost.Account.Asset((int)ASSET.GOLD));
			Assert.Equal(1000 - J.Int(reward, "doubleCost"), (int)GameHost.Account.Asset((int)ASSET.DIAMOND));
		}
	}
}
