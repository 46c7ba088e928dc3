using System.Collections.Generic;
using App.Enum;
using LitJson;
using Xunit;

namespace Game.Tests
{
	/// <summary>The weapon reforge job (issue 16, job 17) from the weapon view's star button.</summary>
	[Collection("Game")]
	public class ReforgeTests
	{
		const string Info = HeroTests.Info + "WeaponInfoGrp/";

		/// <summary>The sword (101) on the account and the client at a level, transcendence and stars.</summary>
		static void SetSword(int level, int grade, List<int> stars)
		{
			JsonData w = HeroTests.Me().Map("weaponInven")["101"];
			w["_l"] = level;
			w["_g"] = grade;
			w["_r"] = JsonMapper.ToObject(JsonMapper.ToJson(stars));
			App.Net.WeaponItem item = Global.Data.User.WeaponInven[101];
			item.SetGrade(grade);
			item.SetLevel(level);
			item.SetReforgePassives(stars);
		}

		/// <summary>The hero screen's weapon view on the sword.</summary>
		static void OpenSword()
		{
			if (GameHost.Find("GameInfoPanel") == null)
				GameHost.Click("MainPanel/Container/LBBtnGrp/WeaponPanelBtn");
			else
				GameHost.Click(HeroTests.Info + "TabGrp/GOTabWeapon");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Info + "WeaponInfo") != null, 5), GameHost.Dump(null));
			GameHost.Click("1/101");
		}

		// Job 17: a sword at its max level (transcended 3 times, level 40) shows the star button; the
		// reforge panel spins its reels, takes the Reforgable row's time stones and the result panel
		// shows the sword with its new star, which the account holds.
		[Fact]
		public void ReforgeAMaxLevelWeapon()
		{
			GameHost.Start();
			JsonData w = HeroTests.Me().Map("weaponInven")["101"];
			int level = (int)w["_l"], grade = (int)w["_g"];
			try
			{
				SetSword(40, 3, new List<int>());
				HeroTests.Give(ASSET.TIME_STONE, 150);
				OpenSword();
				GameHost.Click(Info + "WeaponEnchantGrp/LackGrp/StarReworkBtnGrp");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponStarOpenPanel") != null, 5), GameHost.Dump(null));
				Assert.Equal("100", HeroTests.Text("WeaponStarOpenPanel/MainPanel/BtnReforge/CostLabel"));
				GameHost.Click("WeaponStarOpenPanel/MainPanel/BtnHelp");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponStarInfoPanel") != null, 5), GameHost.Dump(null));
				Assert.Equal("UI_REFORGE_001", HeroTests.Text("WeaponStarInfoPanel/MainPanel/Title"));
				GameHost.Click("WeaponStarInfoPanel/MainPanel/BtnClose");
				GameHost.Wait(1);

				GameHost.Click("WeaponStarOpenPanel/MainPanel/BtnReforge");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponStarResultPanel") != null, 10), GameHost.Dump(null));
				JsonData stars = HeroTests.Me().Map("weaponInven")["101"]["_r"];
				Assert.Equal(1, stars.Count);
				Assert.Equal("50", HeroTests.Me().Asset((int)ASSET.TIME_STONE).ToString());
				Assert.Equal("Sword", HeroTests.Text("WeaponStarResultPanel/MainPanel/NameLabel"));
				Assert.Contains("UI_REFORGE_009", HeroTests.Text("WeaponStarResultPanel/MainPanel/DescLabel"));
				Assert.Equal(1, Global.Data.User.WeaponInven[101].ReforgeCount);

				GameHost.Click("WeaponStarResultPanel/MainPanel/BtnClose");
				GameHost.Wait(1);
				Assert.Null(GameHost.Find("WeaponStarOpenPanel"));
				GameHost.Click(HeroTests.Info + "PanelSelecterGrp/Close");
				GameHost.Wait(1);
			}
			finally
			{
				SetSword(level, grade, new List<int>());
			}
		}

		// Job 17 (re-roll): the star of a reforged sword, picked on its own, is re-rolled for the
		// CONST Craft_Cost_Normal time stone; the account keeps one star and gains a mileage point
		// and a re-roll of the day.
		[Fact]
		public void RerollTheOptionOfAStar()
		{
			GameHost.Start();
			JsonData w = HeroTests.Me().Map("weaponInven")["101"];
			int level = (int)w["_l"], grade = (int)w["_g"];
			try
			{
				SetSword(40, 3, new List<int> { 9001 });
				HeroTests.Give(ASSET.TIME_STONE, 5);
				int day = (int)HeroTests.Me().Account["dayReforgeCount"];
				OpenSword();
				GameHost.Click(Info + "WeaponEnchantGrp/LackGrp/StarResetBtnGrp");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponStarRwPanel") != null, 5), GameHost.Dump(null));
				const string Panel = "WeaponStarRwPanel/MainPanel/";
				Assert.Equal("1", HeroTests.Text(Panel + "BtnReset/CostLabel"));
				Assert.Contains("UI_Arm_03", HeroTests.Text(Panel + "StarList/Grid/Star0/EquipSet/Title"));

				GameHost.Click(Panel + "BtnReset");
				Assert.True(GameHost.RunUntil(() => Global.Data.User.DayReforgeCount == day + 1, 5), GameHost.Dump(null));
				Assert.Equal(1, HeroTests.Me().Map("weaponInven")["101"]["_r"].Count);
				Assert.Equal("4", HeroTests.Me().Asset((int)ASSET.TIME_STONE).ToString());
				Assert.Equal("4", HeroTests.Text(Panel + "AssetGrp/Label"));
				Assert.Equal(day + 1, (int)HeroTests.Me().Account["dayReforgeCount"]);

				GameHost.Click(Panel + "BtnClose");
				GameHost.Wait(1);
				GameHost.Click(HeroTests.Info + "PanelSelecterGrp/Close");
				GameHost.Wait(1);
			}
			finally
			{
				SetSword(level, grade, new List<int>());
			}
		}
	}
}
