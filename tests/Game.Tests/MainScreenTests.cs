using System;
using System.Text.RegularExpressions;
using App.Enum;
using Core.BigInt;
using GameServer;
using LitJson;
using Xunit;

namespace Game.Tests
{
	/// <summary>The main-screen jobs: the idle stage battle, rage and hero level-up.</summary>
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

		/// <summary>
		/// Runs frames until cond holds (as GameHost.RunUntil) and sums the gold of the gold actions
		/// (AssetApplyGold) that pick takes, as they are queued meanwhile.
		/// </summary>
		static bool RunUntilQueued(Func<App.Net.AssetApplyGold.Req.Action, bool> pick, Func<bool> cond, float maxGameSeconds, out BigInteger gold)
		{
			var before = new System.Collections.Generic.HashSet<App.Net.AssetApplyGold.Req.Action>(App.Net.AssetApplyGold.Inst.actions);
			var queued = new System.Collections.Generic.HashSet<App.Net.AssetApplyGold.Req.Action>();
			bool held = GameHost.RunUntil(() =>
			{
				foreach (var a in App.Net.AssetApplyGold.Inst.actions)
					if (pick(a) && !before.Contains(a)) queued.Add(a);
				return cond();
			}, maxGameSeconds);
			gold = 0;
			foreach (var a in queued)
				gold += new BigInteger(a.value);
			return held;
		}

		/// <summary>The same gold on the account and on the client (as after a sync).</summary>
		static void SetGold(long value)
		{
			GameHost.Account.SetAsset((int)ASSET.GOLD, value);
			Global.Data.User.Assets[ASSET.GOLD].SetCost(value.ToString());
		}

		// The hero fights the stage's monsters on its own; a clear loads the next stage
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

		// Stage jump: the sheep knight (1007) joins the party with its gauge one short of full
		// (Active 100705: rate 1, +1 a use, full at 10, a jump of 2); its jump skill fills the gauge
		// and jumps: the stage begin and the skill use go out, the server moves the stage on by 2 (the
		// knight jumps only below the highest stage reached), the jump plays and the landed stage
		// loads; the server keeps the emptied gauge on the hero.
		[Fact]
		public void SheepKnightJumpsStagesWhenItsGaugeIsFull()
		{
			MainScreen();
			App.Net.Account account = (App.Net.Account)typeof(App.Data.User).GetField("account", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Global.Data.User);
			int maxLv = account.maxLv;
			account.maxLv = 20;
			GameHost.Account.Account["maxLv"] = 20;
			if (!GameHost.Account.Map("characters").ContainsKey("1007"))
				GameHost.Account.Map("characters")["1007"] = JsonMapper.ToObject("{\"idx\":1007,\"grade\":1,\"level\":1,\"costume\":0,\"active\":{},\"passive\":{},\"standby\":{},\"weapon\":0,\"param\":\"\",\"petSlotUnlockCount\":0}");
			Global.Data.User.AddPC(1007);
			Global.Data.User.AddPartyUnit(1007);
			Global.Data.User.PC[1007].Param = "{\"_g\":9,\"_s\":0}";
			try
			{
				Assert.True(GameHost.RunUntil(() => Global.Manager.Battle.Now.IsJumping, 200), "no jump:\n" + GameHost.Dump(null));
				int stage = Global.Manager.Battle.Now.StageNo;
				Assert.True(GameHost.RunUntil(() => !Global.Manager.Battle.Now.IsJumping && Global.Manager.Battle.Now.StageNo == stage + 2, 20), "no landing on " + (stage + 2) + ":\n" + GameHost.Dump("AssetPanel"));
				Assert.Equal(stage + 2, J.Int(GameHost.Account.Account, "stage"));
				Regex shown = new Regex("\n +NormalStageSet\n +Stage \"" + (stage + 2) + "\"\n");
				Assert.True(GameHost.RunUntil(() => shown.IsMatch(GameHost.Dump("AssetPanel")), 10), GameHost.Dump("AssetPanel"));
				Assert.Equal(0, J.Int(JsonMapper.ToObject(J.Str(GameHost.Account.Map("characters")["1007"]["param"])), "_g"));
			}
			finally
			{
				Global.Data.User.DelPartyUnit(1007);
				account.maxLv = System.Math.Max(maxLv, Global.Data.User.Stage);
				GameHost.Account.Account["maxLv"] = account.maxLv;
			}
		}

		// A tap on the hero's button levels the hero up, takes the cost shown on the button
		// and shows the new level; the level reaches the server with the next gold sync.
		[Fact]
		public void TapOnTheHeroButtonLevelsUpAndTheSyncStoresTheLevel()
		{
			MainScreen();
			SetGold(1000);
			App.Data.PC pc = Global.Data.User.PC[1];
			int level = pc.Level;
			BigInteger cost = Global.Manager.Battle.Now.GetLevelUpCost(1, level);
			// The sync's 5-second limit counts wall-clock seconds, which the fast game loop of the
			// tests before may not have let pass.
			typeof(App.Game.Scenario).GetField("prevSyncTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Global.Manager.Battle.Scenario, 0L);

			GameHost.Click(HeroBtn);
			// Gold that comes in meanwhile (kills, the helper's quests: every gold action but the
			// level-up's, 4) is counted apart.
			BigInteger earned;
			Assert.True(RunUntilQueued(a => a.type != 4, () => pc.Level > level, 5, out earned), "no level-up:\n" + GameHost.Dump(HeroBtn));
			Assert.Equal(level + 1, pc.Level);
			Assert.Matches(new Regex("\n +LevGrp\n +Label \"" + (level + 1) + "\"\n"), GameHost.Dump(HeroBtn));
			Assert.True(Gold() - earned < new BigInteger(1000) - cost + new BigInteger(1), "the cost was not taken: " + Gold());

			Assert.True(GameHost.RunUntil(() => J.Int(GameHost.Account.Map("characters")["1"], "level") == level + 1, 400), "the level did not reach the server");
		}

		// Hold: a held hero button keeps levelling up, faster the longer it is held, and
		// stops on release.
		[Fact]
		public void HoldOnTheHeroButtonLevelsUpSeveralTimes()
		{
			MainScreen();
			SetGold(1000000000000);
			App.Data.PC pc = Global.Data.User.PC[1];
			int level = pc.Level;

			UICamera.Press(GameHost.Find(HeroBtn), true);
			GameHost.Wait(2);
			UICamera.Press(GameHost.Find(HeroBtn), false);
			GameHost.Wait(0.5f);
			int held = pc.Level;
			Assert.True(held > level + 2, "only " + (held - level) + " levels from a held button");
			Assert.Matches(new Regex("\n +LevGrp\n +Label \"" + held + "\"\n"), GameHost.Dump(HeroBtn));
			Assert.True(Gold() < new BigInteger(1000000000000), "no gold taken");
			GameHost.Wait(1);
			Assert.Equal(held, pc.Level);
		}

		// Auto-level: while the auto level-up buff (Shop 17, its TTL read as the end time)
		// runs, the main panel levels the heroes up on its own (the helper first) as far as the gold
		// goes, with no tap; once the buff is gone, no more.
		[Fact]
		public void AutoLevelUpBuffLevelsTheHeroesWithoutATap()
		{
			MainScreen();
			Func<int> levels = () => Global.Manager.UI.Data.Unit[1].Base.Level + Global.Manager.UI.Data.Unit[3001].Base.Level;
			int before = levels();
			BigInteger cost = Global.Manager.Battle.Now.GetLevelUpCost(1, Global.Data.User.PC[1].Level);
			SetGold(long.Parse((cost * new BigInteger(3)).ToString()));
			App.Net.Shop buff = new App.Net.Shop(17);
			buff.SetLevel(1);
			buff.SetTTL(Global.Utils.Secs() + 600);
			Global.Data.User.Shops["17"] = buff;
			try
			{
				Assert.True(GameHost.RunUntil(() => levels() > before, 10), "no auto level-up:\n" + GameHost.Dump(HeroBtn));
				Assert.True(Gold() < cost * new BigInteger(3), "no gold taken");
			}
			finally
			{
				Global.Data.User.Shops.Remove("17");
			}
			// Without the buff the gold the battle brings in stays unspent.
			GameHost.Wait(2);
			int auto = levels();
			GameHost.Wait(5);
			Assert.Equal(auto, levels());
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

		// Rage: with a charge, the rage button puts the heroes in rage mode, spends the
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

		// Once the best stage reaches REBORN_MIN_STAGE the return button shows; its panel's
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

		// Rates: a rebirth after a run of 10 minutes (since the last rebirth) stores the run's
		// rates as the return panel shows them: the karma earned per minute and the best stage per
		// whole minute (49 / 10); with them the buff tab offers sleep mode (party level 100).
		[Fact]
		public void RebirthStoresTheRunsRatesAndTheShopOffersSleep()
		{
			MainScreen();
			JsonData reborn = GameHost.Account.Map("reborn");
			reborn["last"] = Call.Now() - 600;
			System.Numerics.BigInteger karma = GameHost.Account.Asset((int)ASSET.KARMA);
			Return();
			double reward = (double)(GameHost.Account.Asset((int)ASSET.KARMA) - karma);
			Assert.InRange((double)reborn["karmaPerMin"], reward * 60 / 610, reward * 60 / 599);
			Assert.Equal(4, J.Int(reborn, "stagePerMin"));
			Assert.Equal(4f, Global.Data.User.ScenarioReborn.stagePerMin);
			Close("ReturnedPanel/MainPanel/GONomalGrp/BtnGrp/ConfirmBtnGrp", "ReturnedPanel");

			App.Net.Account account = PlanetTests.ClientAccount();
			int partyLv = account.partyLv;
			account.partyLv = 100;
			GameHost.Click("AssetPanel/Container/AssetGrp/DiaPlusBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ShopPanel") != null, 10), GameHost.Dump(null));
			GameHost.Click("ShopPanel/MainPanel/SelecterGrp/BuffShopBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("BuffShopGrp/GoodSleepGrp/GOBtnGrp") != null, 5), GameHost.Dump("ShopPanel"));
			account.partyLv = partyLv;
			reborn["karmaPerMin"] = reborn["stagePerMin"] = 0;
			Global.Data.User.ScenarioReborn.karmaPerMin = Global.Data.User.ScenarioReborn.stagePerMin = 0;
			Close("ShopPanel/MainPanel/PanelTopGrp/Close", "ShopPanel");
		}

		/// <summary>Opens the return panel from the main screen (best stage at REBORN_MIN_STAGE - 1).</summary>
		static void OpenReturnPanel()
		{
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnedPanel") == null && GameHost.Find("ReturnPanel") == null, 5));
			SetNowMax(Global.Info.RebornMinStage - 1);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel/Container/RBBtnGrp/ReturnBtn") != null, 120), "no return button");
			GameHost.Click("MainPanel/Container/RBBtnGrp/ReturnBtn");
			Assert.NotNull(GameHost.Find("ReturnPanel"));
		}

		// Reservation: with a rebirth ticket the return panel's reservation button opens the
		// reservation panel (best stage up to MaxEnableLv); its reservation books MaxEnableLv and
		// closes both panels.
		[Fact]
		public void ReturnReservationBooksTheStage()
		{
			MainScreen();
			GameHost.Account.SetAsset((int)ASSET.REBORN_TICKET, 1);
			Global.Data.User.Assets[ASSET.REBORN_TICKET].SetCost("1");
			int maxLv = SetMaxLv(Global.Info.RebornMinStage + 100);
			OpenReturnPanel();
			GameHost.Click("ReturnPanel/MainPanel/GOReservationBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnReservationPanel") != null, 5), "no reservation panel:\n" + GameHost.Dump(null));
			string panel = GameHost.Dump("ReturnReservationPanel");
			Assert.Matches(new Regex("\n +LBNowStageCount \"" + Global.Data.User.NowMax + "\"\n"), panel);
			Assert.Matches(new Regex("\n +LBReservationStageCount \"" + Global.Info.MaxEnableLv + "\"\n"), panel);

			GameHost.Click("ReturnReservationPanel/MainPanel/GOReservationBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnReservationPanel") == null && GameHost.Find("ReturnPanel") == null, 5), "panels still open");
			Assert.True(Global.Data.User.GetReturnReservation().isReturnReservation);
			Assert.Equal(Global.Info.MaxEnableLv, Global.Data.User.GetReturnReservation().reservationStage);
			Global.Data.User.CancelReturnReservation();
			SetMaxLv(maxLv);
		}

		/// <summary>The highest stage ever on the account and on the client, and the reservation limit from it; gives the old one.</summary>
		static int SetMaxLv(int stage)
		{
			var account = (App.Net.Account)typeof(App.Data.User).GetField("account", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Global.Data.User);
			int old = account.maxLv;
			GameHost.Account.Account["maxLv"] = stage;
			account.maxLv = stage;
			Global.Info.MaxEnableLv = Global.Manager.Battle.Scenario.MaxEnableLv;
			return old;
		}

		// Bonus return: with AUTO_CHECK_REBORN_AREATYPE 1 the bonus button asks for the
		// shown number first; the right button sends the doubled return, paid in diamonds.
		[Fact]
		public void BonusReturnAsksTheNumberThenRebornsDoubled()
		{
			MainScreen();
			GameHost.Account.SetAsset((int)ASSET.DIAMOND, 1000000);
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost("1000000");
			int reborn = J.Int(GameHost.Account.Account["reborn"], "count");
			OpenReturnPanel();
			GameHost.Click("ReturnPanel/MainPanel/BtnGrp/GOBonusRewardBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("AutoPreventionPopupPanel") != null && GameHost.Find("ReturnPanel") == null, 5), "no auto-prevention popup:\n" + GameHost.Dump(null));
			string asked = GameHost.Find("AutoPreventionPopupPanel/MainPanel/GOQuestionGrp/LBQuestion").GetComponent<UILabel>().text;
			for (int i = 1; i <= 3; i++)
			{
				string btn = "AutoPreventionPopupPanel/MainPanel/GOQuestionGrp/GOAnswerBtn_" + i;
				if (GameHost.Find(btn + "/LBAnswer_" + i).GetComponent<UILabel>().text == asked)
				{
					GameHost.Click(btn);
					break;
				}
			}
			Assert.True(GameHost.RunUntil(() => J.Int(GameHost.Account.Account["reborn"], "count") == reborn + 1, 60), "no doubled return:\n" + GameHost.Dump(null));
			Assert.True(GameHost.Account.Asset((int)ASSET.DIAMOND) < 1000000, "no diamonds paid");
			Assert.Null(GameHost.Find("AutoPreventionPopupPanel"));
			if (GameHost.RunUntil(() => GameHost.Find("ReturnedPanel") != null, 10))
				Close("ReturnedPanel/MainPanel/GONomalGrp/BtnGrp/ConfirmBtnGrp", "ReturnedPanel");
		}

		// Box: a cleared stage with a StageReward box (stage 3, box 11, every rebirth) is
		// reported and the server's answer puts the box in the account's and the client's inventory.
		[Fact]
		public void StageClearWithARewardRowGivesItsBox()
		{
			MainScreen();
			int held = Global.Data.User.BoxInven.ContainsKey(11) ? Global.Data.User.BoxInven[11] : 0;
			int stored = J.Int(GameHost.Account.Map("boxInven"), "11");
			Global.Manager.Battle.Scenario.LoadForce(3);
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Stage == 3 && Global.Manager.Battle.Now.State == STAGE_STATE.BATTLE, 60), "no stage 3");
			App.Net.ScenarioEnd.count = 1;
			Assert.True(GameHost.RunUntil(() => Global.Data.User.BoxInven.ContainsKey(11) && Global.Data.User.BoxInven[11] > held, 120), "no box:\n" + GameHost.Dump(null));
			Assert.Equal(held + 1, Global.Data.User.BoxInven[11]);
			Assert.Equal(stored + 1, J.Int(GameHost.Account.Map("boxInven"), "11"));
		}

		/// <summary>Taps a panel's close or confirm button and lets the panel's closing run out.</summary>
		static void Close(string button, string panel)
		{
			GameHost.Click(button);
			Assert.True(GameHost.RunUntil(() => GameHost.Find(panel) == null, 5), panel + " still open");
		}

		// The battery saver (shown from the first rebirth on) covers the screen with the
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

		static object Net(string field)
		{
			return typeof(App.Net.ApiTrans).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Core.Utils.Singleton<App.Net.ApiTrans>.Inst);
		}

		// The heartbeat goes out every 5 seconds and is answered; a socket the server
		// drops is connected again with the session's reconnect, and the heartbeat goes on.
		[Fact]
		public void HeartbeatIsAnsweredAndADroppedSocketReconnects()
		{
			MainScreen();
			App.Net.ApiTrans api = Core.Utils.Singleton<App.Net.ApiTrans>.Inst;
			Assert.True(GameHost.RunUntil(() => (bool)Net("waitHeartBeat"), 10), "no heartbeat sent");
			Assert.True(GameHost.RunUntil(() => !(bool)Net("waitHeartBeat"), 10), "no heartbeat answer");

			((Core.Utils.WebSocket)Net("client")).Close();
			Assert.True(GameHost.RunUntil(() => !api.IsReady, 5), "the dropped socket went unnoticed");
			Assert.True(GameHost.RunUntil(() => api.IsReady, 30), "no reconnect");
			Assert.False(api.IsTerminated);
			// The heartbeat goes on over the new socket.
			Assert.True(GameHost.RunUntil(() => (bool)Net("waitHeartBeat"), 10), "no heartbeat after the reconnect");
			Assert.True(GameHost.RunUntil(() => !(bool)Net("waitHeartBeat"), 10), "no heartbeat answer after the reconnect");
		}

		// A forced exit result (tried at the client's check of results) pauses the game,
		// ends the session and shows its panel with the result's text; its button quits the app.
		// Afterwards the session is opened again for the next tests.
		[Theory]
		[InlineData("__in_maintenance", UI_PANEL.APPLICATION_QUIT, "The server is under maintenance. Please try again later.")]
		[InlineData("__expired_session", UI_PANEL.APPLICATION_QUIT, null)]
		[InlineData("__update_app", UI_PANEL.APPLICATION_UPGRADE, null)]
		public void ForcedExitShowsItsPanelAndEndsTheSession(string result, UI_PANEL panel, string text)
		{
			MainScreen();
			App.Net.ApiTrans api = Core.Utils.Singleton<App.Net.ApiTrans>.Inst;
			Assert.True(api.CheckCriticalResult(result));
			Assert.True(api.IsTerminated);
			Assert.Equal(result, api.LastError);
			Assert.NotEqual(UI_PANEL.NONE, Global.Manager.UI.Panel.IsActivePanel(panel));
			string msg = GameHost.Find("PopupPanel/MainPanel/LBMsg").GetComponent<UILabel>().text;
			Assert.False(string.IsNullOrEmpty(msg));
			if (text != null)
				Assert.Equal(text, msg);
			GameHost.Click("PopupPanel/MainPanel/GOAlertBtn");
			Assert.False(UnityEngine.Engine.Running, "the app did not quit");

			// Back to a running game: the app runs on, the panel goes, the session opens again.
			UnityEngine.Engine.Running = true;
			Global.Manager.UI.Panel.CloseAllSubPanel();
			UnityEngine.Engine.Running = true;
			typeof(App.Net.ApiTrans).GetField("pWork", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(api, null);
			api.Reconnect();
			Global.Manager.Battle.Now.Resume();
			Assert.True(GameHost.RunUntil(() => api.IsReady && GameHost.Find("PopupPanel") == null, 30), "no session again:\n" + GameHost.Dump(null));
		}

		// Gold: the stage begin carries the stage's gold rate (golds), not the balance; the
		// stored gold stays what the syncs made it.
		[Fact]
		public void StageBeginKeepsTheStoredGold()
		{
			MainScreen();
			SetGold(5000);
			GameHost.Account.Account["lastStage"] = Call.Now();
			bool answered = false;
			Global.Manager.Battle.Scenario.SendScenarioBegin(false, () => answered = true);
			Assert.True(GameHost.RunUntil(() => answered, 10), "no begin answer");
			Assert.True(GameHost.Account.Asset((int)ASSET.GOLD) >= 5000, "gold " + GameHost.Account.Asset((int)ASSET.GOLD));
		}

		// Helper dance: with the dance shop buff (Shop 9) the helper dances after a clear;
		// its taps pay the dance gold in STAGE_BOX_TOUCH_MAX parts, one a tap, also while a diamond
		// bonus waits (so the taps pay the gold once, not more).
		[Fact]
		public void HelperDanceTapsPayTheDanceGoldOnce()
		{
			MainScreen();
			JsonData shop = JsonMapper.ToObject("{\"_i\":9,\"_l\":1,\"_t\":0,\"_c\":0}");
			GameHost.Account.Map("shops")["9"] = shop;
			Global.Data.User.Shops[9] = Core.Utils.NJson.Decode<App.Net.Shop>(shop.ToJson());
			Global.Data.User.ResetShopBuff();
			// No diamonds taken today yet, on the account and on the client, so the bonus waits.
			GameHost.Account.Map("danceReward")["_d"] = "2000-1-1";
			Global.Data.User.DanceReward.Set(new App.Net.DanceReward { _d = "2000-1-1" });
			Global.Info.IgnoreFever = 0;
			Assert.True(GameHost.RunUntil(() => Global.Manager.Battle.Now.State == STAGE_STATE.DANCE, 120), "no dance:\n" + GameHost.Dump(null));
			App.Unit.Helper helper = Global.Manager.Battle.Now.Helper;
			Func<string, object> field = name => typeof(App.Unit.Helper).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(helper);
			BigInteger gold = (BigInteger)field("goldRewards");
			int taps = (int)field("maxCount");
			BigInteger sum;
			Assert.True(RunUntilQueued(a => a.type == 3, () =>
			{
				UnityEngine.Input.mouseButtonsDown.Add(0);
				return (int)field("nowCount") == taps;
			}, 10, out sum), "the taps were not counted");
			// Each payout is rounded, so the sum may miss the gold by half a unit a tap.
			Assert.InRange((sum - gold).ToFloat(), -taps / 2f, taps / 2f);

			GameHost.Account.Map("shops").Remove("9");
			Global.Data.User.Shops.Remove(9);
			Global.Data.User.ResetShopBuff();
			Assert.True(GameHost.RunUntil(() => Global.Data.User.DanceReward._d != "2000-1-1", 30), "no dance reward answered");
		}

		// Jump: past the sheep knight's conditions (best stage 100, a rebirth) the offline
		// reward of 10 minutes away at stagePerMin 1 moves the stage on 10 stages and offers a jump
		// of 10 more (up to the last StageData row); its bonus jumps there, on screen and on the
		// account.
		[Fact]
		public void OfflineRewardJumpMovesTheStage()
		{
			MainScreen();
			GameHost.Account.SetAsset((int)ASSET.DIAMOND, 1000);
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost("1000");
			int maxLv = SetMaxLv(100);
			int count = Global.Data.User.ScenarioReborn.count;
			Global.Data.User.ScenarioReborn.count = 1;
			int rebornCount = J.Int(GameHost.Account.Map("reborn"), "count");
			GameHost.Account.Map("reborn")["count"] = 1;
			GameHost.Account.Map("reborn")["stagePerMin"] = 1;
			try
			{
				Global.Manager.Battle.Scenario.LoadForce(3);
				Assert.True(GameHost.RunUntil(() => Global.Data.User.Stage == 3 && Global.Manager.Battle.Now.State == STAGE_STATE.BATTLE, 60), "no stage 3");
				GameHost.Account.Account["lastStage"] = Call.Now() - 630;
				Global.Manager.Battle.Scenario.SendScenarioBegin(false);
				Assert.True(GameHost.RunUntil(() => GameHost.Find("OfflineRewardPanel/MainPanel/JumpGrp") != null, 60), "no jump offer:\n" + GameHost.Dump(null));
				Assert.Equal("13 (+10)", GameHost.Find("OfflineRewardPanel/MainPanel/JumpGrp/LBStage").GetComponent<UILabel>().text);
				Assert.Equal("23 (+10)", GameHost.Find("OfflineRewardPanel/MainPanel/JumpGrp/LBJumpStage").GetComponent<UILabel>().text);
				Assert.True(GameHost.RunUntil(() => Global.Manager.Battle.Now.StageNo == 13 && J.Int(GameHost.Account.Account, "stage") == 13, 30), "no move to 13");
				GameHost.Wait(0.5f); // past the stage's 0.2 s start (Load's readyEvt), as a player clicks
				Close("OfflineRewardPanel/MainPanel/JumpGrp/GOBonusBtn", "OfflineRewardPanel");
				Assert.True(GameHost.RunUntil(() => Global.Manager.Battle.Now.StageNo == 23 && Global.Manager.Battle.Now.State == STAGE_STATE.BATTLE, 30), "no landing on 23:\n" + GameHost.Dump("AssetPanel"));
				Assert.Equal(23, J.Int(GameHost.Account.Account, "stage"));
			}
			finally
			{
				Global.Data.User.ScenarioReborn.count = count;
				GameHost.Account.Map("reborn")["stagePerMin"] = 0;
				GameHost.Account.Map("reborn")["count"] = rebornCount;
				SetMaxLv(System.Math.Max(maxLv, Global.Data.User.Stage));
			}
		}

		// A stage begin after OFFLINE_REWARD_DELAY away brings the offline reward panel with
		// the gold earned; its diamond bonus doubles the gold on the account.
		[Fact]
		public void OfflineRewardShowsAfterAPauseAndTheBonusDoublesIt()
		{
			MainScreen();
			GameHost.Account.SetAsset((int)ASSET.DIAMOND, 1000);
			Global.Data.User.Assets[ASSET.DIAMOND].SetCost("1000");
			GameHost.Account.Account["lastStage"] = Call.Now() - 3600;
			// The stage begin the main stage sends on its next load (as the stage jump sends it).
			((App.Game.Scenario)Global.Manager.Battle.Now).SendScenarioBegin(false);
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
