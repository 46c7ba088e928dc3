using App.Enum;
using Xunit;

namespace Game.Tests
{
	/// <summary>The dungeon jobs from the main screen's Dungeon menu.</summary>
	[Collection("Game")]
	public class DungeonTests
	{
		const string List = "DgPanel/MainPanel/";
		const string Keys = "DgKeyBuyPanel/MainPanel/";

		/// <summary>
		/// The dungeon list, for an account reborn once (the menu stays locked before, MainPanel
		/// SetDisabled); the menu is drawn again as on the next stage.
		/// </summary>
		static void OpenList()
		{
			GameHost.Start();
			if (GameHost.Find(List + "ScrollView/GOItemGrid") != null)
				return;
			Global.Data.User.ScenarioReborn.count = 1;
			((MainPanel)Global.Manager.UI.Panel.Control[UI_PANEL.MAIN_PANEL]).SetRetrunBtnDisplay(Global.Data.User.Stage);
			GameHost.Click("MainPanel/Container/MenuGrp/Dungeon");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(List + "ScrollView/GOItemGrid") != null, 5), GameHost.Dump(null));
		}

		/// <summary>The path of a dungeon card by its title (cards are renamed to their DungeonID once the list scrolls).</summary>
		static string Card(string title)
		{
			foreach (UnityEngine.Transform t in GameHost.Find(List + "ScrollView/GOItemGrid").transform)
			{
				if (t.gameObject.activeSelf && t.Find("LBTitle").GetComponent<UILabel>().text == title)
					return List + "ScrollView/GOItemGrid/" + t.name + "/";
			}
			return null;
		}

		/// <summary>
		/// Every account has its helper (the penguin, Helper 3001); an account still without one gets
		/// it here as a reward would give it: on the server's account and the client's User.
		/// </summary>
		static void GiveHelper()
		{
			if (Global.Data.User.Helper != null)
				return;
			var helper = LitJson.JsonMapper.ToObject("{\"idx\":3001,\"grade\":1,\"level\":1,\"costume\":0,\"active\":{},\"passive\":{},\"standby\":{},\"weapon\":0,\"param\":\"\",\"petSlotUnlockCount\":0,\"equipPetId\":0,\"count\":0,\"progress\":0}");
			HeroTests.Me().Map("helpers")["3001"] = helper;
			HeroTests.Me().Account["helper"] = 3001;
			var net = Core.Utils.NJson.Decode<App.Net.Helper>(helper.ToJson());
			net.SetTag(new App.Data.Helper(net));
			Global.Data.User.HelperInven[3001] = net;
			Global.Data.User.SetPartyHelper(3001);
			Global.Manager.UI.Data.Unit[3001].Check();
		}

		/// <summary>
		/// A card's enter button (or the gold dungeon's) loads the lobby scene (DungeonIn); hero 1 is
		/// put in the party through the select panel unless the stored party has it already.
		/// </summary>
		static void Lobby(string card, string enter = "GOEnterBtn", int idx = 1)
		{
			GameHost.Click(card + enter);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgPartyPanel") != null && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "DungeonJoin", 5), GameHost.Dump(null));
			if (Global.Data.User.Dungeons[idx].Joins.Contains(1))
				return;
			GameHost.Click("DgPartyPanel/GOPartyEdit");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgPartyListPanel") != null, 5), GameHost.Dump(null));
			GameHost.Click("DgPartyListPanel/GOCharGrid/DGPartyListItem");
			GameHost.Click("DgPartyListPanel/GOBtnConfirm");
		}

		// The list shows the dungeons (DungeonData) and the keys; a card's enter button keeps
		// the dungeon and level and loads the lobby scene (DungeonIn), where the party is chosen and
		// the start (DungeonOpen) takes a key and loads the run: here the one key refilled since the
		// last was spent 31 minutes ago (ContentPrice 1 RecoverTime 1800, as TicketBase.Count).
		[Fact]
		public void DungeonLobbyStartsARunAndTheRunPaysTheChosenRoute()
		{
			GameHost.Start();
			HeroTests.Me().Account["dungeonTicket"]["_c"] = 0;
			HeroTests.Me().Account["dungeonTicket"]["_g"] = Global.Utils.Secs() - 31 * 60;
			Global.Data.User.DungeonTicket._c = 0;
			Global.Data.User.DungeonTicket._g = Global.Utils.Secs() - 31 * 60;
			OpenList();
			GiveHelper();
			string card = Card("Forest Dungeon");
			Assert.NotNull(card);
			Assert.Equal("1", HeroTests.Text(card + "LBLevelInfo"));
			Assert.Equal("1/5", HeroTests.Text(List + "DungeonKey/Amount"));
			// The gold dungeon (DungeonType 1) is shown apart, not in the list.
			Assert.Equal("Gold Dungeon", HeroTests.Text(List + "GoldenDungeon/Title"));

			Lobby(card);
			Assert.Equal(1, Global.Manager.UI.Data.Dungeon.idx);
			Assert.Equal(1, Global.Data.User.CurrentDungeon);
			Assert.Equal("Forest Dungeon", HeroTests.Text("DgPartyPanel/LBDgName"));
			Assert.Equal(new[] { 1 }, Global.Data.User.Dungeons[1].Joins.ToArray());
			int keys = Global.Data.User.DungeonTicket.Count;
			GameHost.Click("DgPartyPanel/GOIsChainBtn");
			Assert.True(GameHost.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Dungeon", 5), GameHost.Dump(null));
			Assert.Equal(keys - 1, Global.Data.User.DungeonTicket._c);
			Assert.Equal(keys - 1, (int)HeroTests.Me().Account["dungeonTicket"]["_c"]);
			Assert.Equal("[1]", HeroTests.Me().Account["dungeons"]["1"]["_j"].ToJson());
			Run();
		}

		// The first stage cleared (DungeonBegin, DungeonClear) opens the fork with a reward
		// weapon per route (_rr); a route's card goes on to it; clearing its last stage pays that
		// weapon and its box and shows them, and raises the dungeon's level (as Dungeon.AddClear);
		// the clear panel goes back to the lobby, where the run passed its route (state 2) starts
		// anew (no continue), and a level below the top one offers a chained run.
		static void Run()
		{
			LitJson.JsonData d = HeroTests.Me().Account["dungeons"]["1"];
			Assert.Equal(2, d["_rr"].Count);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgForkPanel/GOForkGrid/1") != null, 200), GameHost.Dump(null));
			Assert.Equal("[101]", HeroTests.Me().Account["dungeons"]["1"]["_c"].ToJson());
			int arm = (int)d["_rr"]["1"];
			// Route weapons are of the dungeon's RewardArmInfo grades.
			var row = Table.Manager.Inst.Reader.DungeonData[1];
			Assert.Contains(Table.Manager.Inst.Reader.Arms[arm].Grade, new[] { row.RewardArmInfo(0), row.RewardArmInfo(1) });
			int had = Global.Data.User.WeaponInven.ContainsKey(arm) ? Global.Data.User.WeaponInven[arm]._c : 0;
			GameHost.Click("DgForkPanel/GOForkGrid/1");
			// The client's record takes the clear's reply, sent once the server has stored it all.
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Dungeons[1]._t == 2, 200), GameHost.Dump(null));
			d = HeroTests.Me().Account["dungeons"]["1"];
			Assert.Equal(1, d["_rr"].Count);
			Assert.Equal("[1]", d["_cr"].ToJson());
			Assert.Equal(2, (int)d["_t"]);
			Assert.Equal(2, (int)d["_l"]);
			Assert.Equal(2, (int)d["_l2"]);
			Assert.Equal(had + 1, (int)HeroTests.Me().Map("weaponInven")[arm.ToString()]["_c"]);

			// The route's end shows the clear panel with the weapon; its quit goes back to the lobby.
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgClearPanel/MainPanel/LBWpName") != null, 10), GameHost.Dump(null));
			Assert.Equal(Table.Manager.Inst.Reader.Arms[arm].Name, HeroTests.Text("DgClearPanel/MainPanel/LBWpName"));
			Assert.Equal("X1", HeroTests.Text("DgClearPanel/MainPanel/LBWpCnt"));
			GameHost.Click("DgClearPanel/MainPanel/GOQuitBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgPartyPanel/GOIsChainBtn") != null, 10), GameHost.Dump(null));
			Assert.Null(GameHost.Find("DgPartyPanel/GOContinueBtn"));
			Assert.Equal(2, Global.Data.User.Dungeons[1].MaxLevel);
			HeroTests.Me().Account["dungeonTicket"]["_c"] = 5;
			Global.Data.User.DungeonTicket._c = 5;
			GameHost.Click("DgPartyPanel/GOLvlDown");
			Assert.Equal("2", HeroTests.Text("DgPartyPanel/LBChainCount"));
			Assert.NotNull(GameHost.Find("DgPartyPanel/GOChainDownBtn"));

			d["_l"] = 1;
			d["_l2"] = 1;
			Global.Data.User.Dungeons[1]._l = 1;
			Global.Data.User.Dungeons[1]._l2 = 1;
			Global.Manager.UI.Panel.LoadStageScene(false);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel") != null, 10), GameHost.Dump(null));
		}


		// Fork side panels: the re-roll (DungeonReset) draws the route rewards again for CONST
		// Dungeon_Reward_Reset_Price diamonds; the fork's close asks first (DgQuitPanel, dungeon, level
		// and stage) and its quit goes back to the lobby, where the run goes on (continue).
		[Fact]
		public void DungeonForkRerollCostsDiamondsAndQuitGoesBackToTheLobby()
		{
			OpenList();
			GiveHelper();
			Lobby(Card("Forest Dungeon"));
			var diamonds = HeroTests.Me().Asset((int)ASSET.DIAMOND);
			HeroTests.Give(ASSET.DIAMOND, 100);
			GameHost.Click("DgPartyPanel/GOIsChainBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgForkPanel/GOForkGrid/1") != null, 200), GameHost.Dump(null));
			string reset = "DgForkPanel/GOForkGrid/DgForkResetItem/Buttons/Reset";
			Assert.Equal("1", HeroTests.Text(reset + "/Cost"));
			GameHost.Click(reset);
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString() == "99", 5), GameHost.Dump(null));
			Assert.Equal("99", HeroTests.Me().Asset((int)ASSET.DIAMOND).ToString());
			Assert.Equal(2, HeroTests.Me().Account["dungeons"]["1"]["_rr"].Count);
			// Its info (DgRewardResetPanel 0) shows the price and re-rolls the same way.
			GameHost.Click("DgForkPanel/GOForkGrid/DgForkResetItem/Buttons/Info/Button");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgRewardResetPanel/MainPanel/GOResetBtn") != null, 5), GameHost.Dump(null));
			Assert.Equal("UI_Dungeon_036", HeroTests.Text("DgRewardResetPanel/MainPanel/LBDesc"));
			Assert.Equal("1", HeroTests.Text("DgRewardResetPanel/MainPanel/LBResetCost"));
			GameHost.Click("DgRewardResetPanel/MainPanel/GOResetBtn");
			Assert.True(GameHost.RunUntil(() => HeroTests.Me().Asset((int)ASSET.DIAMOND).ToString() == "98" && GameHost.Find("DgRewardResetPanel/MainPanel") == null, 5), GameHost.Dump(null));

			GameHost.Click("DgForkPanel/GOCloseBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgQuitPanel/MainPanel/LBStageInfo") != null, 5), GameHost.Dump(null));
			Assert.Equal("Forest Dungeon UI_Character_002 1", HeroTests.Text("DgQuitPanel/MainPanel/LBDungeonInfo"));
			// Its close button hides it again and the fork stays.
			GameHost.Click("DgQuitPanel/MainPanel/GOCloseBtnGrp");
			GameHost.Wait(1);
			Assert.Null(GameHost.Find("DgQuitPanel"));
			GameHost.Click("DgForkPanel/GOCloseBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgQuitPanel/MainPanel/GOQuitBtnGrp") != null, 5), GameHost.Dump(null));
			GameHost.Click("DgQuitPanel/MainPanel/GOQuitBtnGrp");
			Assert.True(GameHost.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "DungeonJoin" && GameHost.Find("DgPartyPanel") != null, 10), GameHost.Dump(null));
			Assert.Null(GameHost.Find("DgForkPanel"));
			HeroTests.Give(ASSET.DIAMOND, (long)diamonds);

			// The run left in progress (state 1) is continued from the lobby without a key.
			int keys = Global.Data.User.DungeonTicket.Count;
			GameHost.Click("DgPartyPanel/GOContinueBtn");
			Assert.True(GameHost.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Dungeon", 5), GameHost.Dump(null));
			Assert.Equal(keys, (int)HeroTests.Me().Account["dungeonTicket"]["_c"]);
			Run();
		}

		/// <summary>
		/// A chained run of the Forest Dungeon to its end on DgClearChainPanel (two runs, two keys of
		/// five); gives the stored dungeons.
		/// </summary>
		static LitJson.JsonData ChainRun()
		{
			OpenList();
			GiveHelper();
			// A run passed (state 2) on both sides, as a dungeon run leaves it, with level 2 reached
			// and level 1 chosen (the top level reached runs alone).
			var d = HeroTests.Me().Map("dungeons");
			var net = Global.Data.User.GetDungeon(1);
			net._t = 2;
			net._l = 2;
			net._l2 = 1;
			if (!d.ContainsKey("1"))
				d["1"] = LitJson.JsonMapper.ToObject(Core.Utils.NJson.Encode(net));
			d["1"]["_t"] = 2;
			d["1"]["_l"] = 2;
			d["1"]["_l2"] = 1;
			HeroTests.Me().Account["dungeonTicket"]["_c"] = 5;
			Global.Data.User.DungeonTicket._c = 5;
			Lobby(Card("Forest Dungeon"));
			Assert.Equal("2", HeroTests.Text("DgPartyPanel/LBChainCount"));
			GameHost.Click("DgPartyPanel/GOIsChainBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgClearChainPanel/MainPanel/GOWeaponItemGrid/DGClearWeaponItem") != null, 300), GameHost.Dump(null));
			return d;
		}

		// Chained runs: after a passed run (state 2) the lobby's chain count (the most of the
		// keys and AccountLv DungeonCount, 2) sends DungeonLevelUp with continueCnt for two keys; the run
		// takes its route by itself and ends on DgClearChainPanel with a box and a weapon per run;
		// the re-roll (DungeonResetReward) keeps the locked weapon for DungeonHold row 2's price;
		// the quit pays them (DungeonRewardGet) and goes back to the lobby.
		[Fact]
		public void DungeonChainedRunPaysEveryRunAndRerollKeepsTheLocked()
		{
			var d = ChainRun();
			string chain = "DgClearChainPanel/MainPanel/";
			Assert.Equal(3, (int)HeroTests.Me().Account["dungeonTicket"]["_c"]);
			var rwd = HeroTests.Me().Account["dungeons"]["1"]["continueRwd"];
			Assert.Equal(2, rwd["arms"].Count);
			Assert.Equal("X2", HeroTests.Text(chain + "GOBoxGrid/DGClearBoxItem/LBNum"));

			var diamonds = HeroTests.Me().Asset((int)ASSET.DIAMOND);
			HeroTests.Give(ASSET.DIAMOND, 100);
			GameHost.Click(chain + "GOWeaponItemGrid/DGClearWeaponItem");
			Assert.Equal("20", HeroTests.Text(chain + "GOResetBtn/LBResetDiaCost"));
			int kept = GameHost.Find("DgClearChainPanel").GetComponent<DgClearChainPanel>().CheckHoldItem(0) ? 0 : 1;
			int keptArm = (int)rwd["arms"][kept];
			GameHost.Click(chain + "GOResetBtn");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString() == "80", 5), GameHost.Dump(null));
			Assert.Equal(keptArm, (int)HeroTests.Me().Account["dungeons"]["1"]["continueRwd"]["arms"][kept]);
			HeroTests.Give(ASSET.DIAMOND, (long)diamonds);

			int boxes = HeroTests.Me().Map("boxInven").ContainsKey("11") ? (int)HeroTests.Me().Map("boxInven")["11"] : 0;
			GameHost.Click(chain + "GOQuitBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgPartyPanel/GOIsChainBtn") != null, 10), GameHost.Dump(null));
			Assert.Equal(boxes + 2, (int)HeroTests.Me().Map("boxInven")["11"]);
			Assert.Equal(0, (int)HeroTests.Me().Account["dungeons"]["1"]["_t"]);
			d["1"]["_l"] = 1;
			Global.Data.User.Dungeons[1]._l = 1;
			Global.Manager.UI.Panel.LoadStageScene(false);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel") != null, 10), GameHost.Dump(null));
		}

		// Chain-clear panel, info and retry: the info (DgRewardResetPanel 1) shows the
		// re-roll's price (DungeonHold row 1, nothing locked) and its button is the panel's re-roll;
		// the retry takes the rewards (DungeonRewardGet) and chains the same runs again
		// (DungeonLevelUp, continueCnt 2: two more keys), back to the chain panel.
		[Fact]
		public void DungeonChainPanelInfoRerollsAndRetryChainsAgain()
		{
			var d = ChainRun();
			string chain = "DgClearChainPanel/MainPanel/";
			var diamonds = HeroTests.Me().Asset((int)ASSET.DIAMOND);
			HeroTests.Give(ASSET.DIAMOND, 100);
			GameHost.Click(chain + "GOInfoBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgRewardResetPanel/MainPanel/GOResetBtn") != null, 5), GameHost.Dump(null));
			Assert.Equal("UI_Dungeon_037", HeroTests.Text("DgRewardResetPanel/MainPanel/LBDesc"));
			Assert.Equal("10", HeroTests.Text("DgRewardResetPanel/MainPanel/LBResetCost"));
			GameHost.Click("DgRewardResetPanel/MainPanel/GOResetBtn");
			Assert.True(GameHost.RunUntil(() => HeroTests.Me().Asset((int)ASSET.DIAMOND).ToString() == "90", 5), GameHost.Dump(null));
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgRewardResetPanel/MainPanel") == null, 5), GameHost.Dump(null));
			HeroTests.Give(ASSET.DIAMOND, (long)diamonds);

			int boxes = HeroTests.Me().Map("boxInven").ContainsKey("11") ? (int)HeroTests.Me().Map("boxInven")["11"] : 0;
			Assert.Equal("3/2", HeroTests.Text(chain + "GORetryBtnGrp/LBRetryCost"));
			GameHost.Click(chain + "GORetryBtnGrp");
			Assert.True(GameHost.RunUntil(() => (int)HeroTests.Me().Account["dungeonTicket"]["_c"] == 1, 10), GameHost.Dump(null));
			Assert.Equal(boxes + 2, (int)HeroTests.Me().Map("boxInven")["11"]);
			Assert.True(GameHost.RunUntil(() => HeroTests.Me().Account["dungeons"]["1"].ContainsKey("continueRwd") && GameHost.Find(chain + "GOWeaponItemGrid/DGClearWeaponItem") != null, 300), GameHost.Dump(null));
			Assert.Equal(2, HeroTests.Me().Account["dungeons"]["1"]["continueRwd"]["arms"].Count);
			Assert.Equal("1/2", HeroTests.Text(chain + "GORetryBtnGrp/LBRetryCost"));
			Assert.NotNull(GameHost.Find(chain + "GORetryBtnGrp/GORetryBtnCover"));

			GameHost.Click(chain + "GOQuitBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgPartyPanel/GOIsChainBtn") != null, 10), GameHost.Dump(null));
			d["1"]["_l"] = 1;
			Global.Data.User.Dungeons[1]._l = 1;
			HeroTests.Me().Account["dungeonTicket"]["_c"] = 3;
			Global.Data.User.DungeonTicket._c = 3;
			Global.Manager.UI.Panel.LoadStageScene(false);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel") != null, 10), GameHost.Dump(null));
		}

		// Chain-clear panel with grade 6 reward weapons (the server's dungeon rewards that grade
		// here): each run's weapon gets its slot, and the panel goes on to the retry's cost.
		[Fact]
		public void DungeonChainPanelShowsGradeSixWeapons()
		{
			GameHost.Start();
			LitJson.JsonData row = GameHost.ServerTables().Row("DungeonData", "ID", 1);
			LitJson.JsonData grades = row["RewardArmInfo"];
			row["RewardArmInfo"] = LitJson.JsonMapper.ToObject("[6]");
			LitJson.JsonData d;
			try
			{
				d = ChainRun();
			}
			finally
			{
				row["RewardArmInfo"] = grades;
			}
			string chain = "DgClearChainPanel/MainPanel/";
			int slots = 0;
			foreach (UnityEngine.Transform t in GameHost.Find(chain + "GOWeaponItemGrid").transform)
			{
				if (t.gameObject.activeSelf)
				{
					slots++;
					Assert.Equal("Arm_611", t.Find("SPWeaponIcon").GetComponent<UISprite>().spriteName);
				}
			}
			Assert.Equal(2, slots);
			Assert.Equal("3/2", HeroTests.Text(chain + "GORetryBtnGrp/LBRetryCost"));

			// The quit pays plain weapons, as the other chained runs do.
			var arms = HeroTests.Me().Account["dungeons"]["1"]["continueRwd"]["arms"];
			for (int i = 0; i < arms.Count; i++)
				arms[i] = 101;
			GameHost.Click(chain + "GOQuitBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgPartyPanel/GOIsChainBtn") != null, 10), GameHost.Dump(null));
			d["1"]["_l"] = 1;
			Global.Data.User.Dungeons[1]._l = 1;
			Global.Manager.UI.Panel.LoadStageScene(false);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel") != null, 10), GameHost.Dump(null));
		}

		// The gold dungeon: its info shows the top four RewardArmGrade grades and their odds
		// (RewardArmRatio, hundredths of a percent); its own enter and start take a gold key; the
		// fork's re-roll costs the GoldDungeonReroll row of the level and counts against the day's
		// CONST GoldDungeon_Reroll_Limit_Gem (1): once done, the button is covered and a tap sends
		// nothing; the ad re-roll shows in place of the info.
		[Fact]
		public void GoldDungeonShowsItsOddsAndItsRerollStopsAtTheDayLimit()
		{
			OpenList();
			GiveHelper();
			GameHost.Click(List + "GoldenDungeon/InfoBtn");
			string odds = "DgGoldRewardInfoPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(odds + "Reward4/Label") != null, 5), GameHost.Dump(null));
			Assert.Equal("UI_ArmGradeName_002_02\n70 %", HeroTests.Text(odds + "Reward1/Label"));
			Assert.Equal("UI_ArmGradeName_005_02\n2.5 %", HeroTests.Text(odds + "Reward4/Label"));
			Assert.Equal("weapon_grade_05", GameHost.Find(odds + "Reward4/Icon").GetComponent<UISprite>().spriteName);
			GameHost.Click(odds + "CloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(odds) == null, 5), GameHost.Dump(null));
			Lobby(List + "GoldenDungeon/", "EnterBtn", 7);
			int gold = Global.Data.User.GoldDungeonTicket.Count;
			GameHost.Click("DgPartyPanel/GoldStartBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgForkPanel/GOForkGrid/1") != null, 200), GameHost.Dump(null));
			Assert.Equal(gold - 1, (int)HeroTests.Me().Account["goldDungeonTicket"]["_c"]);
			string reset = "DgForkPanel/GOForkGrid/DgForkResetItem/Buttons/";
			Assert.NotNull(GameHost.Find(reset + "ByAds"));
			Assert.Null(GameHost.Find(reset + "Info"));
			var diamonds = HeroTests.Me().Asset((int)ASSET.DIAMOND);
			HeroTests.Give(ASSET.DIAMOND, 100);
			Assert.Equal("30", HeroTests.Text(reset + "Reset/Cost"));
			GameHost.Click(reset + "Reset");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(reset + "Reset/Cover") != null, 5), GameHost.Dump(null));
			Assert.Equal("70", HeroTests.Me().Asset((int)ASSET.DIAMOND).ToString());
			Assert.Equal("1", (string)HeroTests.Me().Account["actionLimitCount"]["1"]["count"]);
			GameHost.Click(reset + "Reset");
			GameHost.Wait(1);
			Assert.Equal("70", HeroTests.Me().Asset((int)ASSET.DIAMOND).ToString());
			HeroTests.Give(ASSET.DIAMOND, (long)diamonds);

			GameHost.Click("DgForkPanel/GOCloseBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgQuitPanel/MainPanel/GOQuitBtnGrp") != null, 5), GameHost.Dump(null));
			GameHost.Click("DgQuitPanel/MainPanel/GOQuitBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("DgPartyPanel") != null, 10), GameHost.Dump(null));
			Global.Manager.UI.Panel.LoadStageScene(false);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel") != null, 10), GameHost.Dump(null));
		}

		// Reward info: a card's reward icon opens DgRewardInfoPanel with the dungeon's two
		// weapon grades (RewardArmInfo) and its box (FinalRewardBoxID at RewardBoxInfo), each with
		// its odds at the card's level (ratio plus increment per level above 1, hundredths of a %).
		[Fact]
		public void DungeonRewardInfoShowsGradesAndBoxWithOdds()
		{
			OpenList();
			string card = Card("Forest Dungeon");
			Assert.Equal("1", HeroTests.Text(card + "LBLevelInfo"));
			GameHost.Click(card + "SPRewardIcon");
			string info = "DgRewardInfoPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(info + "GOCloseBtn") != null, 5), GameHost.Dump(null));
			Assert.Equal("dg_thumb_01", GameHost.Find(info + "SPBossIcon").GetComponent<UISprite>().spriteName);
			Assert.Equal("weapon_grade_01", GameHost.Find(info + "SPRewardIcon_1").GetComponent<UISprite>().spriteName);
			Assert.Equal("UI_ArmGradeName_001_02\n90 %", HeroTests.Text(info + "LBRewardDesc_1"));
			Assert.Equal("UI_ArmGradeName_002_02\n10 %", HeroTests.Text(info + "LBRewardDesc_2"));
			Assert.Equal("icon_box02", GameHost.Find(info + "SPRewardIcon_3").GetComponent<UISprite>().spriteName);
			Assert.Equal("Box_Battle\n100 %", HeroTests.Text(info + "LBRewardDesc_3"));
			GameHost.Click(info + "GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(info) == null, 5), GameHost.Dump(null));
			GameHost.Click(List + "GOCloseBtn");
			GameHost.Wait(1);
		}

		// Keys (DgKeyBuyPanel): too few diamonds covers the buy button and a tap does nothing; with
		// diamonds one key costs ContentPrice 1's Price; ten keys stay covered past BuyMax (5 a day).
		[Fact]
		public void DungeonKeysCostDiamondsAndStopAtTheDailyCap()
		{
			OpenList();
			var diamonds = HeroTests.Me().Asset((int)ASSET.DIAMOND);
			HeroTests.Give(ASSET.DIAMOND, 0);
			int keys = Global.Data.User.DungeonTicket.Count;
			GameHost.Click(List + "DungeonKey/PlusBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Keys + "GOBuyBtnGrp") != null, 5));
			Assert.NotNull(GameHost.Find(Keys + "GOBuyBtnGrp/SPBuyBtnCover"));
			GameHost.Click(Keys + "GOBuyBtnGrp");
			GameHost.Wait(1);
			Assert.Equal(keys, Global.Data.User.DungeonTicket.Count);
			GameHost.Click(Keys + "GOCloseBtn");
			GameHost.Wait(1);

			HeroTests.Give(ASSET.DIAMOND, 100);
			GameHost.Click(List + "DungeonKey/PlusBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Keys + "GOBuyBtnGrp/SPBuyBtnCover") == null, 5));
			Assert.Equal("10", HeroTests.Text(Keys + "GOBuyBtnGrp/LBBuyCost"));
			Assert.NotNull(GameHost.Find(Keys + "GOBuyBtnGrpTen/SPBuyBtnCoverTen"));
			GameHost.Click(Keys + "GOBuyBtnGrp");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.DungeonTicket.Count == keys + 1, 5));
			Assert.Equal("90", HeroTests.Text(Keys + "LBCostGrpcost"));
			Assert.Equal("90", HeroTests.Me().Asset((int)ASSET.DIAMOND).ToString());
			Assert.Equal(keys + 1, (int)HeroTests.Me().Account["dungeonTicket"]["_c"]);
			GameHost.Click(Keys + "GOCloseBtn");
			GameHost.Click(List + "GOCloseBtn");
			HeroTests.Give(ASSET.DIAMOND, (long)diamonds);
			GameHost.Wait(1);
		}
	}
}
