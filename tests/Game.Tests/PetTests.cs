using App.Enum;
using Core.Utils;
using LitJson;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The pet jobs (issue 17) from the main screen's Pet menu.</summary>
	[Collection("Game")]
	public class PetTests
	{
		const string Info = "GameInfoPanel/MainPanel/PetInfoGrp/ExistGrp/";
		const string Grid = "GameInfoPanel/MainPanel/PetSelecterGrp/ScrollView/Grid";

		static long nextPetId = 9000;

		/// <summary>
		/// A grade 1 pet of the first hero on the account, and on the client as a reward brings it
		/// (Global.Box.Arms.ApplyReward).
		/// </summary>
		static long GivePet(int level)
		{
			long id = ++nextPetId;
			JsonData pet = new JsonData();
			pet["idx"] = 1;
			pet["grade"] = 1;
			pet["level"] = level;
			pet["petId"] = id;
			pet["passiveList"] = new JsonData();
			pet["passiveList"].SetJsonType(JsonType.Array);
			pet["preferredDealer"] = ShownHero();
			pet["equip"] = false;
			pet["leader"] = false;
			pet["isLock"] = false;
			HeroTests.Me().Map("pets")[id.ToString()] = pet;
			Global.Box.Arms.ApplyReward(NJson.Decode<App.Net.Pet>(pet.ToJson()));
			return id;
		}

		/// <summary>The hero whose pets the pet view lists (the panel keeps its last hero).</summary>
		static int ShownHero()
		{
			GameObject go;
			if (Global.Manager.UI.Panel.loadedPanel.TryGetValue(UI_PANEL.GAME_INFO_PANEL, out go) && go != null)
			{
				int idx = go.GetComponent<GameInfoPanel>().NowIdx;
				if (Global.Manager.UI.Data.Unit[idx].isHave)
					return idx;
			}
			return 1;
		}

		static void OpenPets()
		{
			GameHost.Start();
			if (GameHost.Find("GameInfoPanel") != null)
			{
				GameHost.Click("GameInfoPanel/MainPanel/PanelSelecterGrp/Close");
				GameHost.Wait(1);
			}
			GameHost.Click("MainPanel/Container/MenuGrp/Pet");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Grid) != null, 5), GameHost.Dump(null));
		}

		static void ClickPet(long id)
		{
			foreach (PetItem item in GameHost.Find(Grid).GetComponentsInChildren<PetItem>())
			{
				if (item.PetId == id)
					UICamera.Click(item.gameObject);
			}
		}

		/// <summary>Pet view: the hero's pet in its list, selected, levelled up for pet food (PetLevelUp).</summary>
		[Fact]
		public void PetLevelUpSpendsPetFood()
		{
			GameHost.Start();
			long id = GivePet(1);
			HeroTests.Give(ASSET.PET_FOOD, 25);
			OpenPets();
			ClickPet(id);
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Info + "Level") != null, 2), GameHost.Dump("GameInfoPanel"));
			Assert.Equal("Lv.1/10", HeroTests.Text(Info + "Level"));
			Assert.Equal("10", HeroTests.Text(Info + "LevelUpBtn/Normal/Cost"));

			GameHost.Click(Info + "LevelUpBtn");
			JsonData pet = HeroTests.Me().Map("pets")[id.ToString()];
			Assert.True(GameHost.RunUntil(() => (int)pet["level"] == 2, 5), GameHost.Dump("GameInfoPanel"));
			GameHost.Wait(1);
			Assert.Equal("15", HeroTests.Me().Asset((int)ASSET.PET_FOOD).ToString());
			Assert.Equal("Lv.2/10", HeroTests.Text(Info + "Level"));
			Assert.Equal(2, Global.Data.User.PetInven[id].level.ToInt());
		}

		/// <summary>
		/// Effect re-roll: a pet with an added effect opens PET_CHANGE_DRUG_PANEL from the pet view;
		/// its change button sends PetChangePassiveSkills for Pet_Grade.ChangeDrugCost change drugs.
		/// </summary>
		[Fact]
		public void EffectRerollSpendsChangeDrugs()
		{
			GameHost.Start();
			long id = GivePet(5);
			JsonData effect = new JsonData();
			effect["id"] = 1;
			effect["value"] = 1;
			effect["baseSkill"] = false;
			HeroTests.Me().Map("pets")[id.ToString()]["passiveList"].Add(effect);
			Global.Data.User.PetInven[id].passiveList.Add(new App.Net.PetPassive { id = 1, value = 1 });
			HeroTests.Give(ASSET.CHANGE_DRUG, 12);
			OpenPets();
			ClickPet(id);
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Info + "ChangeEffectBtn") != null, 2), GameHost.Dump("GameInfoPanel"));
			Assert.Equal("5", HeroTests.Text(Info + "ChangeEffectBtn/Cost"));
			GameHost.Click(Info + "ChangeEffectBtn");
			const string P = "PetChangeEffectPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(P + "GOEffectChangeBtn") != null, 5), GameHost.Dump(null));
			Assert.Equal("Lv.5", HeroTests.Text(P + "LBPetLevel"));
			Assert.Equal("12", HeroTests.Text(P + "LBCurrentChangeDrugCount"));

			GameHost.Click(P + "GOEffectChangeBtn");
			Assert.True(GameHost.RunUntil(() => HeroTests.Text(P + "LBCurrentChangeDrugCount") == "7", 5), GameHost.Dump("PetChangeEffectPanel"));
			Assert.Equal("7", HeroTests.Me().Asset((int)ASSET.CHANGE_DRUG).ToString());
			Assert.Null(GameHost.Find(P + "GOEffectChangeBtn/GOInactiveGrp"));
			GameHost.Click(P + "GOEffectChangeBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(P + "GOEffectChangeBtn/GOInactiveGrp") != null, 5), GameHost.Dump("PetChangeEffectPanel"));
			Assert.Equal("2", HeroTests.Me().Asset((int)ASSET.CHANGE_DRUG).ToString());
			GameHost.Click(P + "GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PetChangeEffectPanel") == null, 5), GameHost.Dump(null));
			GameHost.Click("GameInfoPanel/MainPanel/PanelSelecterGrp/Close");
			GameHost.Wait(1);
		}

		/// <summary>Pet view's info button: PET_INFO_PANEL's two help pages, the next button wraps.</summary>
		[Fact]
		public void PetHelpPagesTurnAndWrap()
		{
			GameHost.Start();
			long id = GivePet(1);
			OpenPets();
			ClickPet(id);
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Info + "InfoBtn") != null, 2), GameHost.Dump("GameInfoPanel"));
			GameHost.Click(Info + "InfoBtn");
			const string P = "PetInfoPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(P + "GONextBtn") != null, 5), GameHost.Dump(null));
			string first = HeroTests.Text(P + "LBTitle");
			Assert.Contains(first, new[] { "UI_Pet", "Pet_Food" });
			GameHost.Click(P + "GONextBtn");
			Assert.NotEqual(first, HeroTests.Text(P + "LBTitle"));
			Assert.Equal(first == "UI_Pet" ? "icon_pet_food_01" : "icon_go_pet01", GameHost.Find(P + "SPIcon").GetComponent<UISprite>().spriteName);
			GameHost.Click(P + "GONextBtn");
			Assert.Equal(first, HeroTests.Text(P + "LBTitle"));
			GameHost.Click(P + "GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PetInfoPanel") == null, 5), GameHost.Dump(null));
			GameHost.Click("GameInfoPanel/MainPanel/PanelSelecterGrp/Close");
			GameHost.Wait(1);
		}

		/// <summary>
		/// Bulk release: PET_ALL_RELEASE_PANEL with grade 1 ticked takes the unequipped, unlocked pets
		/// up to the level; its result panel sends PetReleaseMulti and the pets leave both sides.
		/// </summary>
		[Fact]
		public void BulkReleaseRemovesThePetsOfTheChosenGrade()
		{
			GameHost.Start();
			long a = GivePet(1), b = GivePet(1);
			OpenPets();
			GameHost.Click("GameInfoPanel/MainPanel/PetSelecterGrp/AllReleaseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PetAllReleasePanel") != null, 5), GameHost.Dump(null));
			if (GameHost.Find("PetAllReleasePanel/MainPanel/Grades/Grade1/Check") == null)
				GameHost.Click("PetAllReleasePanel/MainPanel/Grades/Grade1");
			int count = 0;
			foreach (App.Net.Pet p in Global.Data.User.PetInven.Values)
				count += p.level.ToInt() <= 1 && !p.equip && !p.isLock ? 1 : 0;
			Assert.Equal(string.Format(Global.Manager.UI.Util.UIText("UI_AllRelease_4"), count), HeroTests.Text("PetAllReleasePanel/MainPanel/Count"));

			GameHost.Click("PetAllReleasePanel/MainPanel/ReleaseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PetAllReleaseResultPanel") != null, 5), GameHost.Dump(null));
			GameHost.Click("PetAllReleaseResultPanel/MainPanel/ReleaseBtn");
			Assert.True(GameHost.RunUntil(() => !Global.Data.User.PetInven.ContainsKey(a), 5), GameHost.Dump(null));
			Assert.False(Global.Data.User.PetInven.ContainsKey(b));
			Assert.False(HeroTests.Me().Map("pets").ContainsKey(a.ToString()));
			Assert.False(HeroTests.Me().Map("pets").ContainsKey(b.ToString()));
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PetAllReleasePanel") == null, 2), GameHost.Dump(null));
		}

		/// <summary>
		/// The level-up rules of the pet view (PetUtil): the button is off without enough pet food
		/// and the pet shows Max at its grade's level cap (Pet_Grade.LvCap).
		/// </summary>
		[Fact]
		public void PetLevelUpNeedsFoodAndStopsAtTheCap()
		{
			GameHost.Start();
			long poor = GivePet(1), capped = GivePet(10);
			HeroTests.Give(ASSET.PET_FOOD, 5);
			OpenPets();
			Transform grid = GameHost.Find(Grid).transform;
			for (int i = 0; i < grid.childCount; i++)
			{
				PetItem item = grid.GetChild(i).GetComponent<PetItem>();
				if (item.PetId != poor && item.PetId != capped)
					continue;
				UICamera.Click(item.gameObject);
				GameHost.Wait(0.5f);
				bool max = item.PetId == capped;
				Assert.Equal(max ? "Lv.10/10" : "Lv.1/10", HeroTests.Text(Info + "Level"));
				Assert.False(GameHost.Find(Info + "LevelUpBtn").GetComponent<UIButton>().isEnabled);
				Assert.Equal(max, GameHost.Find(Info + "LevelUpBtn/Max") != null);
			}
			GameHost.Click(Info + "LevelUpBtn");
			GameHost.Wait(1);
			Assert.Equal(10, (int)HeroTests.Me().Map("pets")[capped.ToString()]["level"]);
			Assert.Equal(1, (int)HeroTests.Me().Map("pets")[poor.ToString()]["level"]);
			Assert.Equal("5", HeroTests.Me().Asset((int)ASSET.PET_FOOD).ToString());
		}

		/// <summary>
		/// Reward inventory: an egg (box 501) waits in the egg tab; focused and hatched (EggHatching)
		/// it becomes a pet of a hero with a free slot on both sides.
		/// </summary>
		[Fact]
		public void EggHatchesIntoAPet()
		{
			GameHost.Start();
			HeroTests.Me().Map("boxInven")["501"] = 1;
			Global.Box.Arms.ApplyReward(new App.Net.RewardItem { type = (int)REWARD_TYPE.ARMS_BOX, count = 1, value = 501 });
			int pets = HeroTests.Me().Map("pets").Count;
			// The side button shows with the first item; its hide tween ends before a show may start.
			GameHost.Wait(2);
			GameHost.Click(Inv + "RightSide/OpenBtn");
			GameHost.Click(Inv + "AnchorBottomMid/Taps/Tap2");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Inv + "AnchorBottomMid/EggSet/ScrollView/Grid/RewardInventoryItem") != null, 5), GameHost.Dump("RewardInventoryPanel"));
			foreach (RewardInventoryItem item in GameHost.Find(Inv + "AnchorBottomMid/EggSet/ScrollView/Grid").GetComponentsInChildren<RewardInventoryItem>())
			{
				if (item.Index == 501)
				{
					UICamera.Click(item.gameObject);
					break;
				}
			}
			GameHost.Click(Inv + "AnchorBottomMid/EggSet/Hatch");
			Assert.True(GameHost.RunUntil(() => HeroTests.Me().Map("pets").Count == pets + 1, 5), GameHost.Dump("RewardInventoryPanel"));
			GameHost.Wait(1);
			Assert.Equal(0, (int)HeroTests.Me().Map("boxInven")["501"]);
			Assert.Equal(0, Global.Data.User.BoxInven[501]);
			Assert.Equal(pets + 1, Global.Data.User.PetInven.Count);
			Assert.Equal("Pet 1", HeroTests.Text(Inv + "AnchorBottomMid/EggSet/PetInfoSet/Name"));
			HideInventory();
		}

		const string Inv = "RewardInventoryPanel/Container/";

		/// <summary>
		/// A tap on the barrier hides the inventory again (after its show tween ended); a show that
		/// ran while a tween of the side button was still playing left nothing to hide.
		/// </summary>
		static void HideInventory()
		{
			GameHost.Wait(2);
			if (GameHost.Find(Inv + "Barrier") != null)
				GameHost.Click(Inv + "Barrier");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Inv + "Barrier") == null, 5), GameHost.Dump("RewardInventoryPanel"));
			GameHost.Wait(2);
		}

		/// <summary>
		/// Reward inventory: battle boxes (box 11) in the box tab; a tap opens them all (OpenBox):
		/// the boxes are gone and their weapon (Arms 101, one a box) is on the account and the client.
		/// </summary>
		[Fact]
		public void BoxesOpenIntoTheirWeapons()
		{
			GameHost.Start();
			// Two more boxes (PvP matches also pay this box) on the client and the account alike.
			Global.Box.Arms.ApplyReward(new App.Net.RewardItem { type = (int)REWARD_TYPE.ARMS_BOX, count = 2, value = 11 });
			int boxes = Global.Data.User.BoxInven[11];
			HeroTests.Me().Map("boxInven")["11"] = boxes;
			int weapons = (int)HeroTests.Me().Map("weaponInven")["101"]["_c"];
			// The side button shows with the first item; its hide tween ends before a show may start.
			GameHost.Wait(2);
			GameHost.Click(Inv + "RightSide/OpenBtn");
			GameHost.Click(Inv + "AnchorBottomMid/Taps/Tap1");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Inv + "AnchorBottomMid/NormalSet/ScrollView/Grid/RewardInventoryItem") != null, 5), GameHost.Dump("RewardInventoryPanel"));
			GameHost.Wait(2);
			foreach (RewardInventoryItem item in GameHost.Find(Inv + "AnchorBottomMid/NormalSet/ScrollView/Grid").GetComponentsInChildren<RewardInventoryItem>())
			{
				if (item.Index == 11)
				{
					UICamera.Click(item.gameObject);
					break;
				}
			}
			Assert.True(GameHost.RunUntil(() => Global.Data.User.BoxInven[11] == 0, 5), GameHost.Dump("RewardInventoryPanel"));
			Assert.Equal(0, (int)HeroTests.Me().Map("boxInven")["11"]);
			Assert.Equal(weapons + boxes, (int)HeroTests.Me().Map("weaponInven")["101"]["_c"]);
			Assert.Equal(weapons + boxes, Global.Data.User.WeaponInven[101].Count);
			HideInventory();
		}
	}
}
