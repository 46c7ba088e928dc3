using System.Reflection;
using App.Enum;
using Core.Utils;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	/// <summary>The planet jobs (issue 18) from the main screen's Planet menu.</summary>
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

		/// <summary>
		/// Selection -> info -> go: PlanetIn takes the planet's fuel and stores the run; the Planet
		/// scene's idle battle clears stages (PlanetBegin/PlanetEnd store them); with the best stage
		/// at the reborn minimum its return button takes the rebirth out of the planet
		/// (PlanetGameReborn): karma, the run gone, back on the stage scene.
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
			GameHost.Click("PlanetInfoPanel/MainPanel/GoBtn");
			Assert.True(GameHost.RunUntil(() => SceneManager.GetActiveScene().name == "Planet" && GameHost.Find("MainPanel") != null, 30), GameHost.Dump(null));
			Assert.Equal(1, (int)account["planets"][0]["planetIndex"]);
			Assert.Equal(4, (int)account["planetFuel"]["_c"]);
			// The reply as the client keeps it (its Count also refills by the game clock, which runs
			// behind the server's wall clock in the tests).
			Assert.Equal(4, Global.Data.User.PlanetFuel._c);
			Assert.True(GameHost.RunUntil(() => (int)account["planets"][0]["stage"] > 1, 120), "no planet stage stored:\n" + GameHost.Dump(null));

			account["planets"][0]["nowMax"] = Global.Info.RebornMinStage - 1;
			ClientAccount().planets[0].nowMax = Global.Info.RebornMinStage - 1;
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MainPanel/Container/RBBtnGrp/PlanetReturnBtn") != null, 120), "no planet return button:\n" + GameHost.Dump(null));
			GameHost.Click("MainPanel/Container/RBBtnGrp/PlanetReturnBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnPanel") != null, 5), GameHost.Dump(null));
			GameHost.Click("ReturnPanel/MainPanel/BtnGrp/GORetrunBtn");
			Assert.True(GameHost.RunUntil(() => SceneManager.GetActiveScene().name == "Scenario" && GameHost.Find("ReturnedPanel") != null, 60), GameHost.Dump(null));
			Assert.Equal((int)PLANET_STATE_TYPE.NONE, (int)account["planets"][0]["state"]);
			Assert.False(Global.Data.User.IsPlayingPlanet);
			Assert.NotEqual(karma, HeroTests.Me().Asset((int)ASSET.KARMA).ToString());

			account["planetFuel"]["_c"] = 5;
			Global.Data.User.PlanetFuel._c = 5;
			GameHost.Click("ReturnedPanel/MainPanel/GONomalGrp/BtnGrp/ConfirmBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnedPanel") == null && GameHost.Find("MainPanel") != null, 5), GameHost.Dump(null));
		}

		/// <summary>
		/// Sleep mode: GOODNIGHT_SHOP_PANEL's sleep button -> SleepBegin -> the Goodnight scene, whose
		/// controller shows GOODNIGHT_PANEL with the SleepGet reply -> wake-up (GOODNIGHT_OUT_PANEL)
		/// -> the normal collect (SleepEnd) -> back on the stage with RETRUNED_PANEL.
		/// </summary>
		[Fact]
		public void SleepBeginsShowsTheSleepAndWakesUpToTheStage()
		{
			GameHost.Start();
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GOODNIGHT_SHOP_PANEL);
			GameHost.Click("GoodnightShopPanel/MainPanel/GOsleepBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GoodnightPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal("Goodnight", SceneManager.GetActiveScene().name);
			JsonData sleep = HeroTests.Me().Account["sleep"];
			Assert.Equal(1, (int)sleep["state"]);
			Assert.Equal(1, Global.Data.User.Sleep.state);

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
