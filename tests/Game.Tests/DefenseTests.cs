using GameServer;
using Xunit;

namespace Game.Tests
{
	/// <summary>The defense battle run as the Player drives it from the main screen.</summary>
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

		/// <summary>
		/// This many entry tickets on the server and as the client holds them (the last one made a
		/// minute ago), and no best wave yet: a run starts at wave 1 (DefenseBattleUtil.GetStartWaveIdx).
		/// </summary>
		static void HoldTickets(int count)
		{
			J.Child(Me().Account, "mineTicket")["_c"] = count;
			J.Child(Me().Account, "mineTicket")["_g"] = Global.Utils.Secs() - 60;
			Global.Data.User.MineTicket._c = count;
			Global.Data.User.MineTicket._g = Global.Utils.Secs() - 60;
			J.Child(Me().Account, "mine")["bestWaveRecord"] = 0;
			Global.Data.User.Mine.bestWaveRecord = 0;
		}

		/// <summary>A run with the first hero from the menu to its result panel; the wave it reached.</summary>
		static int RunToResult()
		{
			OpenPartyWithOneHero();
			GameHost.Click("DefenseBattlePartyPanel/MainPanel/BtnGo");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleResultPanel") != null, 600), GameHost.Dump(null));
			return int.Parse(Text("DefenseBattleResultPanel/MainPanel/LBWave"));
		}

		/// <summary>The run quit from its pause panel, then its result panel closed.</summary>
		static void QuitRun()
		{
			GameHost.Click("DefenseBattleMainPanel/BtnReturn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePausePanel") != null, 10), GameHost.Dump(null));
			GameHost.Click("DefenseBattlePausePanel/MainPanel/BtnQuit");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleResultPanel") != null, 60), GameHost.Dump(null));
			CloseResult();
		}

		/// <summary>The result panel closed: back on the stage (the lobby, if it opens again, closed too).</summary>
		static void CloseResult()
		{
			GameHost.Click("DefenseBattleResultPanel/MainPanel/BtnClose");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel") != null && GameHost.Find("DefenseBattleResultPanel") == null, 120), GameHost.Dump(null));
			if (GameHost.Find("DefenseBattlePanel") != null)
				GameHost.Click("DefenseBattlePanel/MainPanel/BtnClose");
		}

		/// <summary>The party lines back to empty (the lobby starts without a party).</summary>
		static void ClearParty()
		{
			Global.Data.User.SetDefenseBattleFrontLines(new int[4]);
			Global.Data.User.SetDefenseBattleBackLines(new int[4]);
		}

		// With a nickname and a hero put in the front line (party panel), Go takes an entry
		// ticket (MineIn) and opens the DefenseBattle scene and its HUD; the waves are fought until
		// the run ends. MineReward pays the MineRewardData row of each wave reached (one
		// diamond at waves 1 and 3, 100 gold at wave 2, listed on the result panel), keeps the best
		// wave and makes the run today's board entry; Close returns to the stage.
		[Fact]
		public void DefenseRunEntersWithThePartyAndEndsOnTheResult()
		{
			GameHost.Start();
			string nick = Global.Data.User.Nick;
			Nick("Hero");
			HoldTickets(3);
			((System.Collections.IDictionary)Me().Account).Remove("mineDay");
			try
			{
				OpenPartyWithOneHero();
				System.Numerics.BigInteger diamonds = Me().Asset((int)App.Enum.ASSET.DIAMOND);
				GameHost.Click("DefenseBattlePartyPanel/MainPanel/BtnGo");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleMainPanel") != null, 60), GameHost.Dump(null));
				Assert.Equal(2, Tickets());
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleResultPanel") != null, 600), GameHost.Dump(null));
				int wave = int.Parse(Text("DefenseBattleResultPanel/MainPanel/LBWave"));
				Assert.True(wave > 1, GameHost.Dump("DefenseBattleResultPanel"));
				Assert.Equal(wave, J.Int(J.Child(Me().Account, "mine"), "bestWaveRecord"));
				Assert.Equal(wave, J.Int(J.Child(Me().Account, "mineDay"), "idx"));
				Assert.Equal(diamonds + (wave >= 3 ? 2 : 1), Me().Asset((int)App.Enum.ASSET.DIAMOND));
				var gold = new App.Net.RewardItem { type = (int)App.Enum.REWARD_TYPE.GOLD, count = 100 };
				Assert.Contains("\"" + Global.Manager.UI.Util.GetRewardString(gold) + "\"", GameHost.Dump("DefenseBattleResultPanel/MainPanel/Rewards"));
				Assert.Equal("2/1", Text("DefenseBattleResultPanel/MainPanel/BtnQuickGame/LBCost"));
				CloseResult();
			}
			finally
			{
				Nick(nick);
				ClearParty();
			}
		}

		// DEFENSE_RESULT_PANEL's quick game: after the confirmation one more ticket pays the same
		// wave's rewards again (MineRewardByTicket) and the panel shows the tickets left.
		[Fact]
		public void DefenseReplayPaysTheWaveForATicket()
		{
			GameHost.Start();
			string nick = Global.Data.User.Nick;
			Nick("Hero");
			HoldTickets(2);
			try
			{
				int wave = RunToResult();
				System.Numerics.BigInteger diamonds = Me().Asset((int)App.Enum.ASSET.DIAMOND);
				GameHost.Click("DefenseBattleResultPanel/MainPanel/BtnQuickGame");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("ConfirmPanel") != null, 10), GameHost.Dump(null));
				GameHost.Click("ConfirmPanel/MainPanel/GOBtnGrpReverse/GOYesBtnGrpReverse");
				Assert.True(GameHost.RunUntil(() => Text("DefenseBattleResultPanel/MainPanel/BtnQuickGame/LBCost") == "0/1", 30), GameHost.Dump(null));
				Assert.Equal(0, Tickets());
				Assert.Equal(diamonds + (wave >= 3 ? 2 : 1), Me().Asset((int)App.Enum.ASSET.DIAMOND));
				Assert.Equal(wave.ToString(), Text("DefenseBattleResultPanel/MainPanel/LBWave"));
				// With no ticket left the quick game asks nothing.
				GameHost.Click("DefenseBattleResultPanel/MainPanel/BtnQuickGame");
				GameHost.Wait(1);
				Assert.Null(GameHost.Find("ConfirmPanel"));
				CloseResult();
			}
			finally
			{
				Nick(nick);
				ClearParty();
				HoldTickets(5);
			}
		}

		/// <summary>The HUD item of a hero (front or back line) whose dead mark shows, or null.</summary>
		static UnityEngine.Transform DeadItem(string grid)
		{
			UnityEngine.GameObject g = GameHost.Find("DefenseBattleMainPanel/" + grid);
			for (int i = 0; g != null && i < g.transform.childCount; i++)
			{
				UnityEngine.Transform item = g.transform.GetChild(i);
				if (item.gameObject.activeInHierarchy && item.Find("Dead").gameObject.activeSelf)
					return item;
			}
			return null;
		}

		// Revival: hero 1 in front and hero 1001 behind; when the front hero falls the back
		// hero takes its place, and the fallen hero's face (now in the back line) opens
		// DEFENSE_REVIVAL_POPUP_PANEL: Revive (MineCharacterRevival) takes the revival ticket and
		// brings it back. Quit (pause panel) ends the run.
		[Fact]
		public void DefenseFallenHeroIsRevivedForATicket()
		{
			GameHost.Start();
			string nick = Global.Data.User.Nick;
			Nick("Hero");
			HoldTickets(2);
			if (!Me().Map("characters").ContainsKey("1001"))
				Me().Map("characters")["1001"] = LitJson.JsonMapper.ToObject("{\"idx\":1001,\"grade\":1,\"level\":1,\"costume\":0,\"active\":{},\"passive\":{},\"standby\":{},\"weapon\":0,\"param\":\"\",\"petSlotUnlockCount\":0}");
			Global.Data.User.AddPC(1001);
			Global.Data.User.SetDefenseBattleFrontLines(new[] { 1, 0, 0, 0 });
			Global.Data.User.SetDefenseBattleBackLines(new[] { 1001, 0, 0, 0 });
			J.Child(Me().Account, "mineRevivalTicket")["_c"] = 1;
			J.Child(Me().Account, "mineRevivalTicket")["_g"] = Global.Utils.Secs();
			Global.Data.User.MineRevivalTicket._c = 1;
			Global.Data.User.MineRevivalTicket._g = Global.Utils.Secs();
			try
			{
				GameHost.Click("MainPanel/Container/MenuGrp/DefenseBattle");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") != null, 10), GameHost.Dump(null));
				GameHost.Click("DefenseBattlePanel/MainPanel/BtnParty");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePartyPanel") != null, 10), GameHost.Dump(null));
				GameHost.Click("DefenseBattlePartyPanel/MainPanel/BtnGo");
				Assert.True(GameHost.RunUntil(() => DeadItem("BackGrid") != null, 300), GameHost.Dump(null));
				UnityEngine.Transform dead = DeadItem("BackGrid");
				UICamera.Click(dead.Find("Face").gameObject);
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleRevivalPanel") != null, 10), GameHost.Dump(null));
				Assert.True(Global.Manager.Battle.DefenseBattle.IsPause);
				GameHost.Click("DefenseBattleRevivalPanel/MainPanel/BtnRevive");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleRevivalPanel") == null, 10), GameHost.Dump(null));
				Assert.Equal(0, J.Int(J.Child(Me().Account, "mineRevivalTicket"), "_c"));
				Assert.Equal(1, J.Int(Me().Account, "mineRevivalCount"));
				Assert.False(dead.Find("Dead").gameObject.activeSelf);
				Assert.False(Global.Manager.Battle.DefenseBattle.IsPause);
				QuitRun();
			}
			finally
			{
				Nick(nick);
				ClearParty();
			}
		}

		// Hero 1001 as the server makes a new hero (its grade-1 active skill at level 1),
		// held by the client as the login gives it, joins the front line with a tap (its Active row
		// shows in the skill info) and alone fights the run past wave 1 (its SkillSeq).
		[Fact]
		public void DealerJoinsTheDefensePartyAndFights()
		{
			GameHost.Start();
			string nick = Global.Data.User.Nick;
			Nick("Hero");
			HoldTickets(1);
			LitJson.JsonData dealer = LitJson.JsonMapper.ToObject("{\"idx\":1001,\"grade\":1,\"level\":1,\"costume\":0,\"active\":{\"1\":{\"idx\":1,\"level\":1}},\"passive\":{},\"standby\":{},\"weapon\":0,\"param\":\"\",\"petSlotUnlockCount\":0}");
			Me().Map("characters")["1001"] = dealer;
			App.Net.Character pc = Core.Utils.NJson.Decode<App.Net.Character>(dealer.ToJson());
			pc.SetTag(new App.Data.PC(pc));
			PlanetTests.ClientAccount().characters["1001"] = pc;
			Global.Data.User.AddPC(1001);
			try
			{
				GameHost.Click("MainPanel/Container/MenuGrp/DefenseBattle");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") != null, 10), GameHost.Dump(null));
				GameHost.Click("DefenseBattlePanel/MainPanel/BtnParty");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePartyPanel") != null, 10), GameHost.Dump(null));
				foreach (UnityEngine.Transform item in GameHost.Find("DefenseBattlePartyPanel/MainPanel/CharGrid").transform)
				{
					if (item.GetComponent<DgPartyListItem>().NowIdx == 1001)
						UICamera.Click(item.gameObject);
				}
				Assert.Equal("1/4", Text("DefenseBattlePartyPanel/MainPanel/LBFrontNums"));
				Assert.Equal("Dealer", Text("DefenseBattlePartyPanel/MainPanel/SkillInfo/LBName"));
				GameHost.Click("DefenseBattlePartyPanel/MainPanel/BtnGo");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleResultPanel") != null, 600), GameHost.Dump(null));
				Assert.True(int.Parse(Text("DefenseBattleResultPanel/MainPanel/LBWave")) > 1, GameHost.Dump("DefenseBattleResultPanel"));
				CloseResult();
			}
			finally
			{
				Nick(nick);
				ClearParty();
			}
		}

		// Hero enhance: with auto mode off, a tap on the front hero's face levels it up for
		// its MineCharEnhance gold out of the run's gold (DefenseBattle.LevelUpCharacter); with less
		// gold than that the tap changes nothing.
		[Fact]
		public void DefenseHeroEnhanceSpendsTheRunsGold()
		{
			GameHost.Start();
			string nick = Global.Data.User.Nick;
			Nick("Hero");
			HoldTickets(1);
			try
			{
				OpenPartyWithOneHero();
				GameHost.Click("DefenseBattlePartyPanel/MainPanel/BtnGo");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleMainPanel") != null && Global.Manager.Battle.DefenseBattle.IsLoaded, 60), GameHost.Dump(null));
				App.Game.DefenseBattle battle = Global.Manager.Battle.DefenseBattle;
				GameHost.Click("DefenseBattleMainPanel/BtnAuto");
				Assert.False(battle.IsAutoMode);
				UnityEngine.Transform item = GameHost.Find("DefenseBattleMainPanel/FrontGrid").transform.GetChild(0);
				int lv = battle.GetCharacterLevel(1);
				Core.BigInt.BigInteger need = DefenseBattleUtil.GetNeedGoldCharLvUp(lv, 1);
				Assert.True(battle.CurUserGold < need);
				UICamera.Click(item.Find("Face").gameObject);
				Assert.Equal(lv, battle.GetCharacterLevel(1));
				Assert.True(GameHost.RunUntil(() => battle.CurUserGold >= need, 120), GameHost.Dump(null));
				Core.BigInt.BigInteger gold = battle.CurUserGold;
				UICamera.Click(item.Find("Face").gameObject);
				Assert.Equal(lv + 1, battle.GetCharacterLevel(1));
				Assert.Equal(gold - need, battle.CurUserGold);
				Assert.Equal("Lv." + (lv + 1), item.Find("LBLevel").GetComponent<UILabel>().text);
				QuitRun();
			}
			finally
			{
				Nick(nick);
				ClearParty();
			}
		}

		// Penguin and ad capsule: at wave 1 (Mine.AdRate 10000) the penguin drops the ad
		// capsule; a tap on it pauses the run and asks (UI_DefMod_068). Yes asks the ad network,
		// which has no ad: the no-ad notice (AD_FREE_PANEL) shows, the run goes on, the capsule stays.
		[Fact]
		public void DefenseAdCapsuleWithoutAnAdShowsTheNotice()
		{
			GameHost.Start();
			string nick = Global.Data.User.Nick;
			Nick("Hero");
			HoldTickets(1);
			try
			{
				OpenPartyWithOneHero();
				GameHost.Click("DefenseBattlePartyPanel/MainPanel/BtnGo");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattleMainPanel") != null && Global.Manager.Battle.DefenseBattle.AdsCapsule != null
					&& Global.Manager.Battle.DefenseBattle.State == App.Enum.STAGE_STATE.BATTLE, 60), GameHost.Dump(null));
				App.Game.DefenseBattle battle = Global.Manager.Battle.DefenseBattle;
				UnityEngine.Camera cam = UnityEngine.Camera.main;
				UnityEngine.Vector3 at = battle.AdsCapsule.transform.position - cam.transform.position;
				float unit = 2f * cam.orthographicSize / UnityEngine.Screen.height;
				UnityEngine.Input.mousePosition = new UnityEngine.Vector3(at.x / unit + UnityEngine.Screen.width * 0.5f, at.y / unit + UnityEngine.Screen.height * 0.5f, 0f);
				UnityEngine.Input.mouseButtonsDown.Add(0);
				Assert.True(GameHost.RunUntil(() => GameHost.Find("ConfirmPanel") != null, 5), GameHost.Dump(null));
				Assert.True(battle.IsPause);
				Assert.Contains(Global.Manager.UI.Util.UIText("UI_DefMod_068"), GameHost.Dump("ConfirmPanel"));
				GameHost.Click("ConfirmPanel/MainPanel/GOBtnGrpReverse/GOYesBtnGrpReverse");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("FreeADPanel") != null, 10), GameHost.Dump(null));
				Assert.False(battle.IsPause);
				Assert.NotNull(battle.AdsCapsule);
				GameHost.Click("FreeADPanel/MainPanel/GOQuiteBtn");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("FreeADPanel") == null, 10), GameHost.Dump(null));
				QuitRun();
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
			HoldTickets(1);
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
			HoldTickets(1);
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

		// DEFENSE_RANK_PANEL from the lobby: today's board (S3 mine/mine.{yyyy-MM-dd}) lists the
		// account's entry of today (rank, nick, wave, time); yesterday's board is empty (the empty
		// mark). The player's own line (MineRankingGet) shows today's entry, and stays unranked ("-")
		// on yesterday's tab. The reward tab lists the MineRank tiers as rank ranges ("1", "2 ~ 10", "11 ~").
		[Fact]
		public void DefenseRankShowsTodaysBoardAndRewardTiers()
		{
			GameHost.Start();
			string nick = Global.Data.User.Nick;
			Nick("Hero");
			LitJson.JsonData day = new LitJson.JsonData();
			day["day"] = Global.Utils.ToLocalTime().ToString("yyyy-MM-dd");
			day["idx"] = 7;
			day["playTime"] = 65;
			Me().Account["mineDay"] = day;
			try
			{
				GameHost.Click("MainPanel/Container/MenuGrp/DefenseBattle");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("DefenseBattlePanel") != null, 10), GameHost.Dump(null));
				GameHost.Click("DefenseBattlePanel/MainPanel/BtnRank");
				const string set = "DefenseBattleRankInfoPanel/MainPanel/Container/";
				Assert.True(GameHost.RunUntil(() => GameHost.Find(set + "RankSet/MyRank") != null, 10), GameHost.Dump(null));
				Assert.Equal("1", Text(set + "RankSet/MyRank/LBRank"));
				Assert.Equal("7", Text(set + "RankSet/MyRank/LBWave"));
				Assert.Equal("Hero", Text(set + "RankSet/MyRank/LBName"));
				Assert.Null(GameHost.Find(set + "RankSet/Empty"));
				UnityEngine.Transform row = GameHost.Find(set + "RankSet/WrapCurrent").transform.GetChild(0);
				Assert.Equal("1", row.Find("LBRank").GetComponent<UILabel>().text);
				Assert.Equal("Hero", row.Find("LBName").GetComponent<UILabel>().text);
				Assert.Equal("7", row.Find("LBWave").GetComponent<UILabel>().text);
				Assert.Equal(Global.Manager.UI.Util.ConvertSecToTimeString(65, 2), row.Find("LBTime").GetComponent<UILabel>().text);
				GameHost.Click(set + "RankSet/BtnYesterday");
				Assert.NotNull(GameHost.Find(set + "RankSet/Empty"));
				Assert.Equal("-", Text(set + "RankSet/MyRank/LBRank"));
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
			finally
			{
				Nick(nick);
				((System.Collections.IDictionary)Me().Account).Remove("mineDay");
			}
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
