using System.Linq;
using App.Enum;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The myth weapon job: points from spare weapons, then the myth weapon itself.</summary>
	[Collection("Game")]
	public class MythWeaponTests
	{
		const string Info = HeroTests.Info + "WeaponInfoGrp/";
		const string Panel = "MythWeaponMaterialsPanel/MainPanel/";
		const int Myth = 701;

		/// <summary>As after a reward: the account and the client hold count more of a weapon.</summary>
		static void GiveWeapon(int idx, int count)
		{
			var inven = HeroTests.Me().Map("weaponInven");
			if (!inven.ContainsKey(idx.ToString()))
			{
				inven[idx.ToString()] = LitJson.JsonMapper.ToObject("{\"_i\":" + idx + ",\"_c\":0,\"_l\":1,\"_e\":0,\"_g\":0,\"_r\":[]}");
				Global.Data.User.AddWeaponInven(idx, 0);
			}
			inven[idx.ToString()]["_c"] = (int)inven[idx.ToString()]["_c"] + count;
			Global.Data.User.WeaponInven[idx.ToString()].SetCount((int)inven[idx.ToString()]["_c"]);
		}

		/// <summary>The myth weapon picked in the hero's weapon view, its gain button tapped.</summary>
		static void OpenMaterials()
		{
			GameHost.Start();
			if (GameHost.Find("GameInfoPanel") == null)
				GameHost.Click("MainPanel/Container/LBBtnGrp/WeaponPanelBtn");
			GameHost.Click(HeroTests.Info + "TabGrp/GOTabCharacter");
			GameHost.Click(HeroTests.Info + "TabGrp/GOTabWeapon");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Info + "WeaponInfo") != null, 5), GameHost.Dump(null));
			// The myth row follows the normal rows (its own group row).
			GameHost.Click("1/" + Myth);
			Assert.Equal("Myth Sword", HeroTests.Text(Info + "Info/NameGrp/NameLabelGrp/Label"));
			GameHost.Click(Info + "MythWeaponGainGrp/GainBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Panel + "BtnGrp") != null, 5), GameHost.Dump(null));
		}

		static void CloseAll()
		{
			GameHost.Click(Panel + "BtnGrp/CloseBtn");
			GameHost.Wait(1);
			GameHost.Click(HeroTests.Info + "PanelSelecterGrp/Close");
			GameHost.Wait(1);
		}

		static int Point()
		{
			var points = HeroTests.Me().Map("mythWeaponPoint");
			return points.ContainsKey(Myth.ToString()) ? (int)points[Myth.ToString()]["exp"] : 0;
		}

		// Two axes put in a material slot become 20 myth points (ArmsMythGain MaterialExp 10);
		// without the 50 magic stones the obtain button says so; with them the myth weapon is obtained.
		[Fact]
		public void MaterialsGainPointsAndObtainTheMythWeapon()
		{
			GameHost.Start();
			GiveWeapon(Myth, 0);
			GiveWeapon(102, 2);
			int axes = (int)HeroTests.Me().Map("weaponInven")["102"]["_c"];
			int point = Point();
			int myths = (int)HeroTests.Me().Map("weaponInven")[Myth.ToString()]["_c"];
			HeroTests.Give(ASSET.MAGIC_STONE, 0);
			OpenMaterials();

			GameHost.Click(Panel + "ItemGrid/1");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MythWeaponSelectItemPanel/MainPanel") != null, 5), GameHost.Dump(null));
			var axe = GameHost.Find("MythWeaponSelectItemPanel").GetComponentsInChildren<MythWeapon.MythWeaponGainItem>().First(g => g.WeaponIndex == 102 && g.gameObject.activeInHierarchy);
			UICamera.Click(axe.gameObject);
			const string gain = "MythWeaponGainPanel/MainPanel/GainProcessGrp/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(gain + "CurLabel") != null && HeroTests.Text(gain + "CurLabel") == "0", 5), GameHost.Dump(null));
			GameHost.Click(gain + "BtnGrp/+");
			GameHost.Click(gain + "BtnGrp/+");
			Assert.Equal("2", HeroTests.Text(gain + "CurLabel"));
			GameHost.Click("MythWeaponGainPanel/MainPanel/BtnGrp/ApplyBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MythWeaponGainPanel") == null && GameHost.Find("MythWeaponSelectItemPanel") == null, 5), GameHost.Dump(null));
			Assert.Equal("(" + (point + 20) + " / 20) +20", HeroTests.Text(Panel + "InfoGrp/ProcessGrp/Label"));

			GameHost.Click(Panel + "BtnGrp/ExchangePointBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ConfirmPanel/MainPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("UI_ArmsMyth_21", HeroTests.Text("ConfirmPanel/MainPanel/LBMsg"));
			GameHost.Click(GameHost.Find("ConfirmPanel/MainPanel/GOBtnGrpReverse/GOYesBtnGrpReverse") != null
				? "ConfirmPanel/MainPanel/GOBtnGrpReverse/GOYesBtnGrpReverse" : "ConfirmPanel/MainPanel/GOBtnGrp/GOYesBtnGrp");
			Assert.True(GameHost.RunUntil(() => Point() == point + 20, 10), GameHost.Dump(null));
			Assert.Equal(axes - 2, (int)HeroTests.Me().Map("weaponInven")["102"]["_c"]);
			GameHost.RunUntil(() => GameHost.Find(Panel + "BtnGrp/ObtainBtn") != null, 5);
			// Too few magic stones: the code's own message, the button blinded.
			Assert.Equal("UI_ArmsMyth_5", HeroTests.Text(Panel + "BtnGrp/ObtainBtn/Label"));
			Assert.NotNull(GameHost.Find(Panel + "BtnGrp/ObtainBtn/BlindBg"));
			GameHost.Click(Panel + "BtnGrp/CloseBtn");
			GameHost.Wait(1);

			HeroTests.Give(ASSET.MAGIC_STONE, 50);
			GameHost.Click(Info + "MythWeaponGainGrp/GainBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Panel + "BtnGrp/ObtainBtn") != null, 5), GameHost.Dump(null));
			Assert.Equal("UI_ArmsMyth_2", HeroTests.Text(Panel + "BtnGrp/ObtainBtn/Label"));
			GameHost.Click(Panel + "BtnGrp/ObtainBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MythWeaponCompletePanel/MainPanel") != null, 10), GameHost.Dump(null));
			Assert.Equal(myths + 1, (int)HeroTests.Me().Map("weaponInven")[Myth.ToString()]["_c"]);
			Assert.Equal(point, Point());
			Assert.Equal("0", HeroTests.Me().Asset((int)ASSET.MAGIC_STONE).ToString());
			GameHost.Click("MythWeaponCompletePanel/MainPanel/ConfirmBtn");
			GameHost.Wait(1);
			CloseAll();
		}

		// Refused: with the 20 points but the magic stones spent elsewhere the server refuses
		// the obtain; no completion screen shows and the account gains no myth weapon.
		[Fact]
		public void RefusedObtainShowsNoCompletion()
		{
			GameHost.Start();
			GiveWeapon(Myth, 0);
			int myths = (int)HeroTests.Me().Map("weaponInven")[Myth.ToString()]["_c"];
			int point = Point();
			HeroTests.Me().Map("mythWeaponPoint")[Myth.ToString()] = LitJson.JsonMapper.ToObject("{\"idx\":" + Myth + ",\"exp\":20}");
			Global.Data.User.MythWeaponPoint[Myth] = new App.Net.MythWeaponPoint { idx = Myth, exp = 20 };
			HeroTests.Give(ASSET.MAGIC_STONE, 50);
			HeroTests.Me().SetAsset((int)ASSET.MAGIC_STONE, 0);
			try
			{
				OpenMaterials();
				Assert.Equal("UI_ArmsMyth_2", HeroTests.Text(Panel + "BtnGrp/ObtainBtn/Label"));
				GameHost.Click(Panel + "BtnGrp/ObtainBtn");
				GameHost.Wait(2);
				Assert.Null(GameHost.Find("MythWeaponCompletePanel"));
				Assert.Equal(myths, (int)HeroTests.Me().Map("weaponInven")[Myth.ToString()]["_c"]);
				CloseAll();
			}
			finally
			{
				HeroTests.Me().Map("mythWeaponPoint")[Myth.ToString()]["exp"] = point;
				Global.Data.User.MythWeaponPoint[Myth].exp = point;
				HeroTests.Give(ASSET.MAGIC_STONE, 0);
			}
		}

		/// <summary>A test-only Arms row: a plain grade 1 weapon of the sword hero's type.</summary>
		static TBL.Data.CArms Row(int id)
		{
			var b = new Google.FlatBuffers.FlatBufferBuilder(128);
			var icon = b.CreateString("Arm_104");
			var atlas = b.CreateString("Arms");
			var name = b.CreateString("Test " + id);
			b.Finish(TBL.Data.CArms.CreateCArms(b, id, 1, atlas, icon, name, 1f, 1, 1f, 1f, 1, 0, 0, icon).Value);
			return TBL.Data.CArms.GetRootAsCArms(b.DataBuffer);
		}

		// With 5 normal weapons of the hero's type (2 rows of 4) the myth weapon takes the third
		// row; the row is mapped back into the myth list the way SortList counted it. Nine normal
		// weapons first make the list pool its third group row.
		[Fact]
		public void MythRowFollowsAPartlyFilledNormalRow()
		{
			GameHost.Start();
			var arms = Table.Manager.Inst.Reader.Arms;
			try
			{
				for (int id = 105; id <= 109; id++)
					arms[id] = Row(id);
				if (GameHost.Find("GameInfoPanel") == null)
					GameHost.Click("MainPanel/Container/LBBtnGrp/WeaponPanelBtn");
				GameHost.Click(HeroTests.Info + "TabGrp/GOTabCharacter");
				GameHost.Click(HeroTests.Info + "TabGrp/GOTabWeapon");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("1/109") != null, 5), GameHost.Dump(null));
				for (int id = 106; id <= 109; id++)
					arms.Remove(id);
				GameHost.Click(HeroTests.Info + "TabGrp/GOTabCharacter");
				GameHost.Click(HeroTests.Info + "TabGrp/GOTabWeapon");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("1/105") != null, 5), GameHost.Dump(null));
				Assert.True(GameHost.Find("1/" + Myth) != null, GameHost.Dump(null));
			}
			finally
			{
				for (int id = 105; id <= 109; id++)
					arms.Remove(id);
			}
			GameHost.Click(HeroTests.Info + "PanelSelecterGrp/Close");
			GameHost.Wait(1);
		}

		// INFO and HELP of the materials panel: the myth weapon's title and its equip and collection
		// stats (ArmsPassive); the help turns its pages with Next.
		[Fact]
		public void InfoAndHelpOfTheMythWeapon()
		{
			GameHost.Start();
			GiveWeapon(Myth, 0);
			OpenMaterials();
			GameHost.Click(Panel + "InfoGrp/InfoBtn");
			const string info = "MythWeaponInfoPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(info + "BtnGrp/CloseBtn") != null, 5), GameHost.Dump(null));
			Assert.Equal("Myth Sword", HeroTests.Text(info + "TitleGrp/LBWpTitleName"));
			Assert.NotEqual("-", HeroTests.Text(info + "DetailInfoGrp/EquipStats/DescGrp/1/Upgrade/Label"));
			Assert.Equal("-", HeroTests.Text(info + "DetailInfoGrp/EquipStats/DescGrp/2/Upgrade/Label"));
			Assert.NotEqual("-", HeroTests.Text(info + "DetailInfoGrp/ColletionStats/DescGrp/1/Upgrade/Label"));
			GameHost.Click(info + "BtnGrp/CloseBtn");
			GameHost.Wait(1);

			GameHost.Click(Panel + "BtnGrp/HelpBtn");
			const string help = "MythWeaponHelpPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(help + "BtnGrp/GOCloseBtn") != null, 5), GameHost.Dump(null));
			string title = HeroTests.Text(help + "Title/Label");
			Assert.Contains(title, new[] { "UI_ArmsMyth_11", "UI_ArmsMyth_13" });
			GameHost.Click(help + "ContentGrp/DescGrp/InfoGrp/GOInfoContentNextBtnGrp");
			Assert.Equal(title == "UI_ArmsMyth_11" ? "UI_ArmsMyth_13" : "UI_ArmsMyth_11", HeroTests.Text(help + "Title/Label"));
			Assert.Equal(title == "UI_ArmsMyth_11" ? "UI_ArmsMyth_14" : "UI_ArmsMyth_12", HeroTests.Text(help + "ContentGrp/DescGrp/InfoGrp/LBInfoContent"));
			GameHost.Click(help + "BtnGrp/GOCloseBtn");
			GameHost.Wait(1);
			CloseAll();
		}

		// Rules of the material slots: the count panel stops at the spare copies held, and the
		// slot's cancel button takes its points out again (an exchange of nothing sends nothing).
		[Fact]
		public void MaterialCountIsCappedAndCancelEmptiesTheSlot()
		{
			GameHost.Start();
			GiveWeapon(Myth, 0);
			GiveWeapon(102, 1);
			int axes = (int)HeroTests.Me().Map("weaponInven")["102"]["_c"];
			int point = Point();
			OpenMaterials();
			GameHost.Click(Panel + "ItemGrid/1");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MythWeaponSelectItemPanel/MainPanel") != null, 5), GameHost.Dump(null));
			var axe = GameHost.Find("MythWeaponSelectItemPanel").GetComponentsInChildren<MythWeapon.MythWeaponGainItem>().First(g => g.WeaponIndex == 102 && g.gameObject.activeInHierarchy);
			UICamera.Click(axe.gameObject);
			const string gain = "MythWeaponGainPanel/MainPanel/GainProcessGrp/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(gain + "CurLabel") != null && HeroTests.Text(gain + "CurLabel") == "0", 5), GameHost.Dump(null));
			for (int i = 0; i <= axes; i++)
				GameHost.Click(gain + "BtnGrp/+");
			Assert.Equal(axes.ToString(), HeroTests.Text(gain + "CurLabel"));
			Assert.Equal(axes.ToString(), HeroTests.Text(gain + "MaxLabel"));
			GameHost.Click("MythWeaponGainPanel/MainPanel/BtnGrp/ApplyBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("MythWeaponSelectItemPanel") == null, 5), GameHost.Dump(null));
			Assert.Equal("(" + (point + 10 * axes) + " / 20) +" + (10 * axes), HeroTests.Text(Panel + "InfoGrp/ProcessGrp/Label"));

			GameHost.Click(Panel + "ItemGrid/1/BasicItem/SelectCancelGrp/GOSelectCancelBtn");
			Assert.Equal("(" + point + " / 20) +0", HeroTests.Text(Panel + "InfoGrp/ProcessGrp/Label"));
			Assert.NotNull(GameHost.Find(Panel + "ItemGrid/1/EmptyGrp"));
			GameHost.Click(Panel + "BtnGrp/ExchangePointBtn");
			GameHost.Wait(1);
			Assert.Null(GameHost.Find("ConfirmPanel/MainPanel"));
			Assert.Equal(axes, (int)HeroTests.Me().Map("weaponInven")["102"]["_c"]);
			CloseAll();
		}
	}
}
