using System.Reflection;
using App.Enum;
using Core.Utils;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	/// <summary>The planet jobs from the main screen's Planet menu.</summary>
	[Collection("Game")]
	public class PlanetTests
	{
		const string Menu = "MainPanel/Container/MenuGrp/Planet";
		const string Grid = "PlanetSelectionPanel/Container/ScrollView/Grid";

		/// <summary>Capsule kingdom stage on the account and the client (the planets open above it).</summary>
		static void SetKingdomStage(int stage)
		{
			HeroTests.Me().Account["capsuleKingdomStage"] = stage;
			ClientAccount().capsuleKingdomStage = stage;
		}

		internal static App.Net.Account ClientAccount()
		{
			return (App.Net.Account)typeof(App.Data.User).GetField("account", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Global.Data.User);
		}

		/// <summary>The selection panel, from the menu once the planet content is open.</summary>
		static void OpenSelection()
		{
			GameHost.Start();
			SetKingdomStage(2);
			// The menu's lock follows the account on the main panel's next refresh (a stage change).
			Global.Manager.UI.Panel.loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetRetrunBtnDisplay(Global.Manager.Battle.Now.StageNo);
			GameHost.Click(Menu);
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Grid) != null, 5), GameHost.Dump(null));
		}

		static void ClickPlanet(int i)
		{
			UICamera.Click(GameHost.Find(Grid).transform.GetChild(i).gameObject);
		}

		/// <summary>The info panel's go button (PlanetIn) and the Planet scene with its main panel.</summary>
		static void Go()
		{
			GameHost.Click("PlanetInfoPanel/MainPanel/GoBtn");
			Assert.True(GameHost.RunUntil(() => SceneManager.GetActiveScene().name == "Planet" && GameHost.Find("MainPanel") != null, 30), GameHost.Dump(null));
		}

		/// <summary>
		/// With the best stage at the reborn minimum, the planet's return button takes the rebirth
		/// out (PlanetGameReborn) to the stage scene's RETRUNED_PANEL, which is closed (fuel back to 5).
		/// </summary>
		static void LeaveThroughRebirth()
		{
			JsonData account = HeroTests.Me().Account;
			account["planets"][0]["nowMax"] = Global.Info.RebornMinStage - 1;
			ClientAccount().planets[0].nowMax = Global.Info.RebornMinStage - 1;
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel/Container/RBBtnGrp/PlanetReturnBtn") != null, 120), "no planet return button:\n" + GameHost.Dump(null));
			GameHost.Click("MainPanel/Container/RBBtnGrp/PlanetReturnBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnPanel") != null, 5), GameHost.Dump(null));
			GameHost.Click("ReturnPanel/MainPanel/BtnGrp/GORetrunBtn");
			Assert.True(GameHost.RunUntil(() => SceneManager.GetActiveScene().name == "Scenario" && GameHost.Find("ReturnedPanel") != null, 60), GameHost.Dump(null));
			account["planetFuel"]["_c"] = 5;
			Global.Data.User.PlanetFuel._c = 5;
			GameHost.Click("ReturnedPanel/MainPanel/GONomalGrp/BtnGrp/ConfirmBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnedPanel") == null && GameHost.Find("MainPanel") != null, 5), GameHost.Dump(null));
		}

		/// <summary>
		/// Selection -> info -> go: PlanetIn takes the planet's fuel and stores the run; the Planet
		/// scene's idle battle clears stages (PlanetBegin/PlanetEnd store them), the first clear
		/// reported (stage 1) paying its PlanetStageReward box; the rebirth out of the planet gives
		/// karma and ends the run.
		/// </summary>
		[Fact]
		public void PlanetRunIsFoughtAndLeftThroughRebirth()
		{
			OpenSelection();
			Assert.Equal("5/5", HeroTests.Text("PlanetSelectionPanel/Container/FuelGrp/Fuel"));
			ClickPlanet(1);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PlanetInfoPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("Planet 1", HeroTests.Text("PlanetInfoPanel/MainPanel/Name"));
			Assert.Equal("1", HeroTests.Text("PlanetInfoPanel/MainPanel/FuelGrp/Need"));
			JsonData account = HeroTests.Me().Account;
			string karma = HeroTests.Me().Asset((int)ASSET.KARMA).ToString();
			int boxes = Global.Data.User.BoxInven.ContainsKey(11) ? Global.Data.User.BoxInven[11] : 0;
			int stored = GameServer.J.Int(HeroTests.Me().Map("boxInven"), "11");
			App.Net.PlanetEnd.count = 0;
			Go();
			Assert.Equal(1, (int)account["planets"][0]["planetIndex"]);
			Assert.Equal(4, (int)account["planetFuel"]["_c"]);
			// The reply as the client keeps it (its Count also refills by the game clock, which runs
			// behind the server's wall clock in the tests).
			Assert.Equal(4, Global.Data.User.PlanetFuel._c);
			Assert.True(GameHost.RunUntil(() => (int)account["planets"][0]["stage"] > 1, 120), "no planet stage stored:\n" + GameHost.Dump(null));
			Assert.True(GameHost.RunUntil(() => Global.Data.User.BoxInven.ContainsKey(11) && Global.Data.User.BoxInven[11] == boxes + 1, 10), "no stage box:\n" + GameHost.Dump(null));
			Assert.Equal(stored + 1, (int)HeroTests.Me().Map("boxInven")["11"]);

			LeaveThroughRebirth();
			Assert.Equal((int)PLANET_STATE_TYPE.NONE, (int)account["planets"][0]["state"]);
			Assert.False(Global.Data.User.IsPlayingPlanet);
			Assert.NotEqual(karma, HeroTests.Me().Asset((int)ASSET.KARMA).ToString());
		}

		/// <summary>
		/// The helper's dance in the planet battle: with the dance shop buff (Shop 9, rate 1) every
		/// stage rolls a dance; taps on the dancer count, and when it ends its reward goes out
		/// (PlanetHelperDanceReward) and today's dance record comes back.
		/// </summary>
		[Fact]
		public void HelperDanceInThePlanetSendsItsReward()
		{
			OpenSelection();
			JsonData shop = JsonMapper.ToObject("{\"_i\":9,\"_l\":1,\"_t\":0,\"_c\":0}");
			HeroTests.Me().Map("shops")["9"] = shop;
			Global.Data.User.Shops[9] = NJson.Decode<App.Net.Shop>(shop.ToJson());
			Global.Data.User.ResetShopBuff();
			JsonData daily = HeroTests.Me().Map("danceReward");
			daily["_d"] = "2000-1-1";
			ClickPlanet(1);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PlanetInfoPanel") != null, 5), GameHost.Dump(null));
			Go();
			Assert.True(GameHost.RunUntil(() => Global.Manager.Battle.Now.State == STAGE_STATE.DANCE, 60), "no dance:\n" + GameHost.Dump(null));
			for (int i = 0; i < 3; i++)
			{
				UnityEngine.Input.mouseButtonsDown.Add(0);
				GameHost.Wait(0.1f);
			}
			Assert.True(GameHost.RunUntil(() => GameServer.J.Str(daily["_d"]) != "2000-1-1" && GameServer.J.Str(daily["_d"]) == Global.Data.User.DanceReward._d, 30), "no dance reward sent");
			Assert.True(GameServer.J.Int(daily, "_c") > 0, daily.ToJson());
			Assert.NotEqual(STAGE_STATE.DANCE, Global.Manager.Battle.Now.State);

			HeroTests.Me().Map("shops").Remove("9");
			Global.Data.User.Shops.Remove(9);
			Global.Data.User.ResetShopBuff();
			LeaveThroughRebirth();
		}

		/// <summary>
		/// Sleep mode: the shop's buff tab offers it from party level SleepMode_Level_Limit with
		/// stage and karma rates -> GOODNIGHT_SHOP_PANEL's sleep button -> SleepBegin -> the Goodnight
		/// scene, whose controller shows GOODNIGHT_PANEL with the SleepGet reply -> wake-up
		/// (GOODNIGHT_OUT_PANEL) -> the normal collect (SleepEnd) -> back on the stage with RETRUNED_PANEL.
		/// </summary>
		[Fact]
		public void SleepBeginsShowsTheSleepAndWakesUpToTheStage()
		{
			GameHost.Start();
			int partyLv = ClientAccount().partyLv;
			ClientAccount().partyLv = 100;
			Global.Data.User.ScenarioReborn.stagePerMin = 1;
			Global.Data.User.ScenarioReborn.karmaPerMin = 1;
			GameHost.Click("AssetPanel/Container/AssetGrp/DiaPlusBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ShopPanel") != null, 10), GameHost.Dump(null));
			GameHost.Click("ShopPanel/MainPanel/SelecterGrp/BuffShopBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("BuffShopGrp/GoodSleepGrp/GOBtnGrp") != null, 5), GameHost.Dump(null));
			GameHost.Click("BuffShopGrp/GoodSleepGrp/GOBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GoodnightShopPanel") != null, 5), GameHost.Dump(null));
			ClientAccount().partyLv = partyLv;
			Global.Data.User.ScenarioReborn.stagePerMin = 0;
			Global.Data.User.ScenarioReborn.karmaPerMin = 0;
			GameHost.Click("ShopPanel/MainPanel/PanelTopGrp/Close");
			GameHost.Click("GoodnightShopPanel/MainPanel/GOsleepBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GoodnightPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal("Goodnight", SceneManager.GetActiveScene().name);
			JsonData sleep = HeroTests.Me().Account["sleep"];
			Assert.Equal(1, (int)sleep["state"]);
			Assert.Equal(1, Global.Data.User.Sleep.state);
			// The clock (the Shop row of the sleep type): the time left counts down.
			string left = "";
			Assert.True(GameHost.RunUntil(() => (left = HeroTests.Text("GoodnightPanel/MainPanel/LBTime2")) != "", 1), GameHost.Dump(null));
			GameHost.Wait(2);
			Assert.NotEqual(left, HeroTests.Text("GoodnightPanel/MainPanel/LBTime2"));

			// GOODNIGHT_INFO_PANEL: the rules from CONST (rebirths, stage and karma rates, hours).
			GameHost.Click("GoodnightPanel/MainPanel/GOInfoBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GoodnightInfoPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("Up to 1 rebirth, 100% of a stage a minute, 100% karma a minute, 8 to 8 h of sleep.", HeroTests.Text("GoodnightInfoPanel/MainPanel/LBDesc"));
			GameHost.Click("GoodnightInfoPanel/MainPanel/GOCloseBtn");

			GameHost.Click("GoodnightPanel/MainPanel/GOgoBattleBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GoodnightOutPanel") != null, 5), GameHost.Dump(null));
			GameHost.Click("GoodnightOutPanel/MainPanel/GORetrunBtnGrp");
			Assert.True(GameHost.RunUntil(() => SceneManager.GetActiveScene().name == "Scenario" && GameHost.Find("ReturnedPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(0, (int)sleep["state"]);
			Assert.Equal(0, Global.Data.User.Sleep.state);
			GameHost.Click("ReturnedPanel/MainPanel/GOGoodnightGrp/BtnGrp/ConfirmBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnedPanel") == null && GameHost.Find("MainPanel") != null, 5), GameHost.Dump(null));
		}

		/// <summary>
		/// The bonus collect of a sleep of an hour (karmaPerMin 5.01): GOODNIGHT_OUT_PANEL shows the
		/// karma rounded (300.6 to 301) and its bonus on that (CONST Sleep_EXPReward_Bonus 2) and the
		/// price in diamonds or goodnight tickets; the button pays that price and the account gets
		/// the bonus karma the panel shows (SleepEnd).
		/// </summary>
		[Theory]
		[InlineData("GOBonusRewardBtnGrp", "LBDiaCost", ASSET.DIAMOND)]
		[InlineData("GOBonusTicketBtnGrp", "LBTicketCost", ASSET.GOODNIGHT_TICKET)]
		public void SleepBonusCollectPaysForTheDoubledKarma(string button, string price, ASSET asset)
		{
			const string Out = "GoodnightOutPanel/MainPanel/";
			GameHost.Start();
			HeroTests.Give(asset, 100);
			JsonData reborn = HeroTests.Me().Map("reborn");
			reborn["karmaPerMin"] = 5.01;
			Global.Data.User.ScenarioReborn.karmaPerMin = 5.01f;
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GOODNIGHT_SHOP_PANEL);
			GameHost.Click("GoodnightShopPanel/MainPanel/GOsleepBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GoodnightPanel") != null, 10), GameHost.Dump(null));
			// Asleep an hour and a half minute by either clock (the game's runs behind the server's).
			JsonData sleep = HeroTests.Me().Account["sleep"];
			sleep["begin"] = GameServer.Call.Now() - 3630;
			sleep["usedTimeMinute"] = 0;
			Global.Data.User.Sleep.begin = Global.Utils.Secs() - 3630;
			Global.Data.User.Sleep.usedTimeMinute = 0;
			string karma = HeroTests.Me().Asset((int)ASSET.KARMA).ToString();

			GameHost.Click("GoodnightPanel/MainPanel/GOgoBattleBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GoodnightOutPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("301", HeroTests.Text(Out + "LBBaseKarmaLabel"));
			Assert.Equal("602", HeroTests.Text(Out + "LBUpgradeKarmaLabel"));
			int cost = int.Parse(HeroTests.Text(Out + button + "/" + price));
			Assert.True(cost > 0);
			GameHost.Click(Out + button);
			Assert.True(GameHost.RunUntil(() => SceneManager.GetActiveScene().name == "Scenario" && GameHost.Find("ReturnedPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(100 - cost, (int)HeroTests.Me().Asset((int)asset));
			Assert.Equal((System.Numerics.BigInteger.Parse(karma) + 602).ToString(), HeroTests.Me().Asset((int)ASSET.KARMA).ToString());
			Assert.Equal(0, (int)sleep["state"]);

			reborn["karmaPerMin"] = 0;
			Global.Data.User.ScenarioReborn.karmaPerMin = 0;
			GameHost.Click("ReturnedPanel/MainPanel/GOGoodnightGrp/BtnGrp/ConfirmBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnedPanel") == null && GameHost.Find("MainPanel") != null, 5), GameHost.Dump(null));
		}

		/// <summary>
		/// With the sleep time all used, GOODNIGHT_SHOP_PANEL counts down to the reset date; once it
		/// has come, the reset (SleepReset) clears the used time and the button offers the full
		/// sleep time again.
		/// </summary>
		[Fact]
		public void SleepShopResetsTheUsedTimeAtTheResetDate()
		{
			GameHost.Start();
			JsonData sleep = HeroTests.Me().Account["sleep"];
			sleep["usedTimeMinute"] = 480;
			Global.Data.User.Sleep.usedTimeMinute = 480;
			Global.Data.User.Sleep.resetDate = Global.Utils.Secs();
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GOODNIGHT_SHOP_PANEL);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GoodnightShopPanel/MainPanel/GOsleepBtn/LBSleepBtnTimer") != null, 10), GameHost.Dump(null));
			Assert.Equal("08:00:00", HeroTests.Text("GoodnightShopPanel/MainPanel/GOsleepBtn/LBSleepBtnTimer"));
			Assert.True(GameHost.RunUntil(() => (int)sleep["usedTimeMinute"] == 0, 5), sleep.ToJson());
			GameHost.Click("GoodnightShopPanel/MainPanel/GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GoodnightShopPanel") == null, 5), GameHost.Dump(null));
		}

		/// <summary>
		/// A login with the account asleep (the app started again: Logo with its tables still to
		/// load) goes straight to the Goodnight scene and its GOODNIGHT_PANEL; waking up leads back
		/// to the stage.
		/// </summary>
		[Fact]
		public void LoginWhileAsleepOpensTheGoodnightScene()
		{
			GameHost.Start();
			JsonData sleep = HeroTests.Me().Account["sleep"];
			sleep["state"] = 1;
			sleep["begin"] = GameServer.Call.Now();
			GameHost.SetTables(new Table.Manager());
			SceneManager.LoadScene("Logo");
			Assert.True(GameHost.RunUntil(() => SceneManager.GetActiveScene().name == "Goodnight" && GameHost.Find("GoodnightPanel") != null, 300), GameHost.Dump(null));
			Assert.Equal(1, Global.Data.User.Sleep.state);

			GameHost.Click("GoodnightPanel/MainPanel/GOgoBattleBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GoodnightOutPanel") != null, 5), GameHost.Dump(null));
			GameHost.Click("GoodnightOutPanel/MainPanel/GORetrunBtnGrp");
			Assert.True(GameHost.RunUntil(() => SceneManager.GetActiveScene().name == "Scenario" && GameHost.Find("ReturnedPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(0, (int)sleep["state"]);
			GameHost.Click("ReturnedPanel/MainPanel/GOGoodnightGrp/BtnGrp/ConfirmBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnedPanel") == null && GameHost.Find("MainPanel") != null, 5), GameHost.Dump(null));
		}

		/// <summary>
		/// Party select: PlanetInfoPanel's party button opens PARTY_SELECT_PANEL on the planet's
		/// party; a second hero picked and confirmed joins it (the button's count).
		/// </summary>
		[Fact]
		public void PartySelectAddsAHeroToThePlanetParty()
		{
			OpenSelection();
			if (!HeroTests.Me().Map("characters").ContainsKey("1001"))
				HeroTests.Me().Map("characters")["1001"] = JsonMapper.ToObject("{\"idx\":1001,\"grade\":1,\"level\":1,\"active\":{},\"passive\":{},\"standby\":{},\"weapon\":0,\"param\":\"\"}");
			Global.Data.User.AddPC(1001);
			int party = Global.Data.User.GetPlanetSlots(1).Count;
			Assert.DoesNotContain(1001, Global.Data.User.GetPlanetSlots(1));
			ClickPlanet(1);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PlanetInfoPanel") != null, 5), GameHost.Dump(null));
			GameHost.Click("PlanetInfoPanel/MainPanel/PartyBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PartyListPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("Party : " + party + " / 4", HeroTests.Text("PartyListPanel/MainPanel/LBPartyCapacity"));
			foreach (Transform item in GameHost.Find("PartyListPanel/MainPanel/GOCharGrid").transform)
			{
				if (item.GetComponent<DgPartyListItem>().NowIdx == 1001)
					UICamera.Click(item.gameObject);
			}
			Assert.Equal("Party : " + (party + 1) + " / 4", HeroTests.Text("PartyListPanel/MainPanel/LBPartyCapacity"));
			GameHost.Click("PartyListPanel/MainPanel/GOBtnConfirm");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PartyListPanel") == null, 5), GameHost.Dump(null));
			Assert.Equal("Party : " + (party + 1) + "/4", HeroTests.Text("PlanetInfoPanel/MainPanel/PartyBtn/Title"));

			GameHost.Click("PlanetInfoPanel/MainPanel/CloseBtn");
			GameHost.Click("PlanetSelectionPanel/Container/CloseBtn");
			GameHost.Wait(1);
		}

		/// <summary>
		/// Fuel buy: the selection's fuel button opens PLANET_FUEL_BUY_PANEL; its buy button takes
		/// ContentPrice 8's price (10 diamonds, 10 more per buy of the day) for one fuel (PlanetFuelBuy).
		/// </summary>
		[Fact]
		public void FuelBuyTakesDiamondsForOneFuel()
		{
			OpenSelection();
			HeroTests.Give(ASSET.DIAMOND, 1000);
			JsonData fuel = HeroTests.Me().Map("planetFuel");
			fuel["_c"] = 4;
			fuel["_b"] = 0;
			Global.Data.User.PlanetFuel.Set(NJson.Decode<App.Net.PlanetFuel>(fuel.ToJson()));
			GameHost.Click("PlanetSelectionPanel/Container/FuelGrp/BuyBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PlanetFuelBuyPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("10", HeroTests.Text("PlanetFuelBuyPanel/MainPanel/GOBuyBtnGrp/LBBuyCost"));
			Assert.Equal("Bought today 0/5", HeroTests.Text("PlanetFuelBuyPanel/MainPanel/LBFuelBuyNum"));

			GameHost.Click("PlanetFuelBuyPanel/MainPanel/GOBuyBtnGrp");
			Assert.True(GameHost.RunUntil(() => HeroTests.Text("PlanetFuelBuyPanel/MainPanel/LBFuelBuyNum") == "Bought today 1/5", 5), GameHost.Dump(null));
			Assert.Equal(5, (int)fuel["_c"]);
			Assert.Equal(990, (int)HeroTests.Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal("990", HeroTests.Text("PlanetFuelBuyPanel/MainPanel/LBCostGrpcost"));
			Assert.Equal("20", HeroTests.Text("PlanetFuelBuyPanel/MainPanel/GOBuyBtnGrp/LBBuyCost"));
			Assert.Equal("5/5", HeroTests.Text("PlanetSelectionPanel/Container/FuelGrp/Fuel"));

			GameHost.Click("PlanetFuelBuyPanel/MainPanel/GOCloseBtn");
			GameHost.Click("PlanetSelectionPanel/Container/CloseBtn");
			GameHost.Wait(1);
		}

		/// <summary>
		/// Pet mileage: PlanetInfoPanel's mileage button -> PET_MILEAGE_PANEL lists the planet's pet;
		/// with the mileage full, acquire (PetMileageExchangePet) takes the points, gives the pet and
		/// shows it in PET_MILEAGE_DETAIL_PANEL.
		/// </summary>
		[Fact]
		public void PetMileageExchangeGivesThePlanetsPet()
		{
			OpenSelection();
			JsonData mileage = new JsonData();
			mileage["planetIndex"] = 1;
			mileage["mileage"] = 1;
			HeroTests.Me().Map("petMileages")["1"] = mileage;
			Global.Data.User.PetMileageMap = NJson.Decode<App.Net.PetMileageMap>(HeroTests.Me().Map("petMileages").ToJson());
			ClickPlanet(1);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PlanetInfoPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("1/1", HeroTests.Text("PlanetInfoPanel/MainPanel/MileageGrp/Percent"));
			GameHost.Click("PlanetInfoPanel/MainPanel/MileageGrp/DetailBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PetMileagePanel/MainPanel/AcquireBtn") != null, 5), GameHost.Dump(null));
			int pets = HeroTests.Me().Map("pets").Count;

			GameHost.Click("PetMileagePanel/MainPanel/AcquireBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PetMileageDetailPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("Pet 1", HeroTests.Text("PetMileageDetailPanel/MainPanel/Name"));
			Assert.Equal(pets + 1, HeroTests.Me().Map("pets").Count);
			Assert.Equal(0, (int)HeroTests.Me().Map("petMileages")["1"]["mileage"]);
			Assert.Equal("0/1", HeroTests.Text("PlanetInfoPanel/MainPanel/MileageGrp/Percent"));

			GameHost.Click("PetMileageDetailPanel/MainPanel/CloseBtn");
			GameHost.Click("PlanetInfoPanel/MainPanel/CloseBtn");
			GameHost.Click("PlanetSelectionPanel/Container/CloseBtn");
			GameHost.Wait(1);
		}

		/// <summary>
		/// Warp: a planet played before (best stage 60) -> PLANET_WARP_PANEL -> normal reward
		/// (PlanetGameRebornImmediately) spends one run's fuel, adds the karma and shows
		/// PLANET_WARP_RESULT_PANEL.
		/// </summary>
		[Fact]
		public void WarpSpendsFuelForKarma()
		{
			OpenSelection();
			JsonData played = JsonMapper.ToObject("{\"planetIndex\":1,\"state\":0,\"stage\":60,\"nowMax\":60,\"maxLv\":60,\"slots\":[1],\"joins\":[1]}");
			HeroTests.Me().Account["planets"] = new JsonData();
			HeroTests.Me().Account["planets"].Add(played);
			ClientAccount().planets.Clear();
			ClientAccount().planets.Add(NJson.Decode<App.Net.Account.Planet>(played.ToJson()));
			string karma = HeroTests.Me().Asset((int)ASSET.KARMA).ToString();
			HeroTests.Me().Map("planetFuel")["_c"] = 5;
			Global.Data.User.PlanetFuel.Set(NJson.Decode<App.Net.PlanetFuel>(HeroTests.Me().Map("planetFuel").ToJson()));
			ClickPlanet(1);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PlanetInfoPanel/MainPanel/WarpBtn/Cover") == null, 5), GameHost.Dump(null));
			GameHost.Click("PlanetInfoPanel/MainPanel/WarpBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PlanetWarpPanel/MainPanel/NormalBtn/Cover") == null && GameHost.Find("PlanetWarpPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("60", HeroTests.Text("PlanetWarpPanel/MainPanel/Labels/L2"));

			GameHost.Click("PlanetWarpPanel/MainPanel/NormalBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PlanetWarpResultPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal(4, (int)HeroTests.Me().Map("planetFuel")["_c"]);
			Assert.NotEqual(karma, HeroTests.Me().Asset((int)ASSET.KARMA).ToString());
			Assert.Equal(HeroTests.Me().Asset((int)ASSET.KARMA).ToString(), Global.Data.User.Assets[ASSET.KARMA].Value.ToString());

			HeroTests.Me().Account["planets"] = new JsonData();
			HeroTests.Me().Account["planets"].SetJsonType(JsonType.Array);
			ClientAccount().planets.Clear();
			HeroTests.Me().Map("planetFuel")["_c"] = 5;
			Global.Data.User.PlanetFuel._c = 5;
		}
	}
}
