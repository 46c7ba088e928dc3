using System.Collections.Generic;
using App.Enum;
using LitJson;
using Xunit;

namespace Game.Tests
{
	/// <summary>The weapon reforge job from the weapon view's star button.</summary>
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

		/// <summary>The account and the client with count reforge mileage points.</summary>
		static void SetMileage(int count)
		{
			HeroTests.Me().Map("mileages")["1"] = JsonMapper.ToObject("{\"type\":1,\"count\":\"" + count + "\"}");
			var field = typeof(App.Data.User).GetField("account", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			((App.Net.Account)field.GetValue(Global.Data.User)).mileages[1] = new App.Net.Mileage { type = 1, count = count.ToString() };
		}

		/// <summary>The sword's star re-roll panel with its star 0 picked.</summary>
		static void OpenStars()
		{
			OpenSword();
			GameHost.Click(Info + "WeaponEnchantGrp/LackGrp/StarResetBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponStarRwPanel") != null, 5), GameHost.Dump(null));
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

		/// <summary>The sword at its max level with 150 time stones, its reforge panel open.</summary>
		static void OpenReforge()
		{
			SetSword(40, 3, new List<int>());
			HeroTests.Give(ASSET.TIME_STONE, 150);
			OpenSword();
			GameHost.Click(Info + "WeaponEnchantGrp/LackGrp/StarReworkBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponStarOpenPanel") != null, 5), GameHost.Dump(null));
		}

		// A sword at its max level (transcended 3 times, level 40) shows the star button; the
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
				OpenReforge();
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

		// Refused: the stones were spent elsewhere, so the server refuses the reforge; after
		// its message the waiting panel is gone and the reforge panel closes again.
		[Fact]
		public void RefusedReforgeLeavesThePanelUsable()
		{
			GameHost.Start();
			JsonData w = HeroTests.Me().Map("weaponInven")["101"];
			int level = (int)w["_l"], grade = (int)w["_g"];
			try
			{
				OpenReforge();
				HeroTests.Me().SetAsset((int)ASSET.TIME_STONE, 0);

				GameHost.Click("WeaponStarOpenPanel/MainPanel/BtnReforge");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("PopupPanel/MainPanel") != null, 5), GameHost.Dump(null));
				GameHost.Click("PopupPanel/MainPanel/GOAlertBtn");
				GameHost.Wait(1);
				Assert.Null(GameHost.Find("SmallConnectPanel"));
				GameHost.Click("WeaponStarOpenPanel/MainPanel/BtnClose");
				GameHost.Wait(1);
				Assert.Null(GameHost.Find("WeaponStarOpenPanel"));
				Assert.Equal(0, HeroTests.Me().Map("weaponInven")["101"]["_r"].Count);
				GameHost.Click(HeroTests.Info + "PanelSelecterGrp/Close");
				GameHost.Wait(1);
			}
			finally
			{
				SetSword(level, grade, new List<int>());
			}
		}

		// Re-roll: the star of a reforged sword, picked on its own, is re-rolled for the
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

		// Mileage pick: the star's mileage button opens the option-group pick; its re-roll
		// without a group picked shows the code's message, with one it spends the CONST
		// Craft_Cost_Mileage point for an option of that group and closes.
		[Fact]
		public void MileagePickRerollsIntoTheChosenGroup()
		{
			GameHost.Start();
			JsonData w = HeroTests.Me().Map("weaponInven")["101"];
			int level = (int)w["_l"], grade = (int)w["_g"];
			try
			{
				SetSword(40, 3, new List<int> { 9001 });
				SetMileage(1);
				OpenStars();
				const string Panel = "WeaponStarRwPanel/MainPanel/";
				GameHost.Click(Panel + "StarList/Grid/Star0");
				GameHost.Click(Panel + "BtnMileageReset");
				const string Pick = "WeaponStarRwMileagePanel/MainPanel/";
				Assert.True(GameHost.RunUntil(() => GameHost.Find(Pick + "BtnReset") != null, 5), GameHost.Dump(null));
				Assert.Equal("1", HeroTests.Text(Pick + "MileageGrp/Label"));
				Assert.Contains("UI_Arm_03", HeroTests.Text(Pick + "CurStat"));
				Assert.Null(GameHost.Find(Pick + "BtnReset/Cover"));

				GameHost.Click(Pick + "BtnReset");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("PopupPanel/MainPanel") != null, 5), GameHost.Dump(null));
				Assert.Equal("UI_REFORGE_026", HeroTests.Text("PopupPanel/MainPanel/LBMsg"));
				GameHost.Click("PopupPanel/MainPanel/GOAlertBtn");
				GameHost.Wait(1);

				var group = GameHost.Find("WeaponStarRwMileagePanel").GetComponentInChildren<WeaponReforgeOptionListItem>();
				Assert.Equal(1, group.GroupId);
				GameHost.Click(Pick + "OptionList/Grid/" + group.name);
				Assert.True(group.IsSelected);
				GameHost.Click(Pick + "BtnReset");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponStarRwMileagePanel") == null, 5), GameHost.Dump(null));
				Assert.Equal("0", GameServer.J.Str(HeroTests.Me().Map("mileages")["1"]["count"]));
				Assert.Equal("0", Global.Data.User.WeaponReforgeMileage.count);
				Assert.Contains((int)HeroTests.Me().Map("weaponInven")["101"]["_r"][0], new[] { 9001, 9002, 9003 });
				Assert.NotNull(GameHost.Find(Panel + "BtnMileageReset/Cover"));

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

		// The mileage pick of a holy weapon (Arms 611, grade 6) from the helper's weapon view: its star
		// panel's mileage button opens the pick with the holy mileage, checked against
		// Craft_Cost_Holy_Mileage (the normal cost is raised to 2 for this test, so a wrong constant
		// shows); a picked group's re-roll spends the holy mileage point.
		[Fact]
		public void HolyMileagePickCostsTheHolyMileage()
		{
			GameHost.Start();
			if (!Global.Data.User.WeaponInven.ContainsKey("611"))
			{
				HeroTests.Me().Map("weaponInven")["611"] = JsonMapper.ToObject("{\"_i\":611,\"_c\":1,\"_l\":1,\"_e\":1,\"_g\":0,\"_r\":[]}");
				Global.Box.Arms.ApplyReward(new App.Net.RewardItem { type = (int)REWARD_TYPE.ARMS, count = 1, value = 611 });
			}
			// One piece of two (the shop test may have bought one more), so the view shows its buy group.
			JsonData holy = HeroTests.Me().Map("weaponInven")["611"];
			int count = (int)holy["_c"];
			holy["_c"] = 1;
			holy["_r"] = JsonMapper.ToObject("[9001]");
			Global.Data.User.WeaponInven[611].SetCount(1);
			Global.Data.User.WeaponInven[611].SetReforgePassives(new List<int> { 9001 });
			HeroTests.Me().Map("mileages")["2"] = JsonMapper.ToObject("{\"type\":2,\"count\":\"1\"}");
			var field = typeof(App.Data.User).GetField("account", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			((App.Net.Account)field.GetValue(Global.Data.User)).mileages[2] = new App.Net.Mileage { type = 2, count = "1" };
			var consts = Table.Manager.Inst.Reader.CONST;
			var normal = consts["Craft_Cost_Mileage"];
			var b = new Google.FlatBuffers.FlatBufferBuilder(64);
			b.Finish(TBL.Data.CCONST.CreateCCONST(b, b.CreateString("Craft_Cost_Mileage"), 2f).Value);
			try
			{
				consts["Craft_Cost_Mileage"] = TBL.Data.CCONST.GetRootAsCCONST(b.DataBuffer);
				GameHost.Click("MainPanel/Container/LBBtnGrp/WeaponPanelBtn");
				Assert.True(GameHost.RunUntil(() => GameHost.Find(Info + "WeaponInfo") != null, 5), GameHost.Dump(null));
				GameHost.Click("CharSelecterGrp/GOItemGrid/3001");
				GameHost.Click("611");
				GameHost.Click(Info + "BuyGrp/StarResetBtnGrp");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponStarRwPanel") != null, 5), GameHost.Dump(null));
				GameHost.Click("WeaponStarRwPanel/MainPanel/StarList/Grid/Star0");
				GameHost.Click("WeaponStarRwPanel/MainPanel/BtnMileageReset");
				const string Pick = "WeaponStarRwMileagePanel/MainPanel/";
				Assert.True(GameHost.RunUntil(() => GameHost.Find(Pick + "BtnReset") != null, 5), GameHost.Dump(null));
				Assert.Equal("1", HeroTests.Text(Pick + "MileageGrp/Label"));
				Assert.Equal("1", HeroTests.Text(Pick + "BtnReset/CostLabel"));
				Assert.Null(GameHost.Find(Pick + "BtnReset/Cover"));
				GameHost.Click(Pick + "OptionList/Grid/" + GameHost.Find("WeaponStarRwMileagePanel").GetComponentInChildren<WeaponReforgeOptionListItem>().name);
				GameHost.Click(Pick + "BtnReset");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponStarRwMileagePanel") == null, 5), GameHost.Dump(null));
				Assert.Equal("0", GameServer.J.Str(HeroTests.Me().Map("mileages")["2"]["count"]));
			}
			finally
			{
				consts["Craft_Cost_Mileage"] = normal;
				holy["_c"] = count;
				holy["_r"] = JsonMapper.ToObject("[]");
				Global.Data.User.WeaponInven[611].SetCount(count);
				Global.Data.User.WeaponInven[611].SetReforgePassives(new List<int>());
				foreach (string close in new[] { "WeaponStarRwMileagePanel/MainPanel/BtnClose", "WeaponStarRwPanel/MainPanel/BtnClose", "CharSelecterGrp/GOItemGrid/1", HeroTests.Info + "PanelSelecterGrp/Close" })
					if (GameHost.Find(close) != null)
					{
						GameHost.Click(close);
						GameHost.Wait(1);
					}
			}
		}

		// WEAPON_DETAIL_INFO_PANEL from the star panel's info button: the sword's name, its card and
		// its equip and collection stat rows (four each, the star's reforge row among them).
		[Fact]
		public void DetailPanelListsTheStats()
		{
			GameHost.Start();
			JsonData w = HeroTests.Me().Map("weaponInven")["101"];
			int level = (int)w["_l"], grade = (int)w["_g"];
			try
			{
				SetSword(40, 3, new List<int> { 9001 });
				OpenStars();
				GameHost.Click("WeaponStarRwPanel/MainPanel/BtnWeaponInfo");
				const string Detail = "WeaponStatsInfoPanel/MainPanel/";
				Assert.True(GameHost.RunUntil(() => GameHost.Find(Detail + "BtnClose") != null, 5), GameHost.Dump(null));
				Assert.Equal("Sword", HeroTests.Text(Detail + "Title/NameLabel"));
				Assert.NotNull(GameHost.Find(Detail + "WeaponInfoPivot/WeaponInfoPopupLeft/Icon"));
				string rows = GameHost.Dump(Detail + "StatsList/Grid");
				Assert.True(rows.IndexOf("UI_Arm_03") < rows.IndexOf("UI_Arm_04"), rows);
				Assert.Equal(10, GameHost.Find(Detail + "StatsList/Grid").transform.childCount);
				GameHost.Click(Detail + "BtnClose");
				GameHost.Wait(1);
				GameHost.Click("WeaponStarRwPanel/MainPanel/BtnClose");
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
