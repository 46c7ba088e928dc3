using System.Linq;
using App.Enum;
using Core.Utils;
using LitJson;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The pet jobs from the main screen's Pet menu.</summary>
	[Collection("Game")]
	public class PetTests
	{
		const string Info = "GameInfoPanel/MainPanel/PetInfoGrp/ExistGrp/";
		const string Grid = "GameInfoPanel/MainPanel/PetSelecterGrp/ScrollView/Grid";

		static long nextPetId = 9000;

		/// <summary>
		/// A grade 1 pet of the shown hero (or of the unit dealer) on the account, and on the client as a reward brings it
		/// (Global.Box.Arms.ApplyReward).
		/// </summary>
		static long GivePet(int level, int dealer = 0)
		{
			long id = ++nextPetId;
			JsonData pet = new JsonData();
			pet["idx"] = 1;
			pet["grade"] = 1;
			pet["level"] = level;
			pet["petId"] = id;
			pet["passiveList"] = new JsonData();
			pet["passiveList"].SetJsonType(JsonType.Array);
			pet["preferredDealer"] = dealer > 0 ? dealer : ShownHero();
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
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_StatName_002"), HeroTests.Text(P + "Effects/Effect1/Type"));

			// The re-roll draws the next PetsPassive effect: unit ATK (1) becomes unit HP (2).
			GameHost.Click(P + "GOEffectChangeBtn");
			Assert.True(GameHost.RunUntil(() => HeroTests.Text(P + "LBCurrentChangeDrugCount") == "7", 5), GameHost.Dump("PetChangeEffectPanel"));
			Assert.Equal("7", HeroTests.Me().Asset((int)ASSET.CHANGE_DRUG).ToString());
			Assert.Equal(2, (int)HeroTests.Me().Map("pets")[id.ToString()]["passiveList"][0]["id"]);
			Assert.True(GameHost.RunUntil(() => HeroTests.Text(P + "Effects/Effect1/Type") == Global.Manager.UI.Util.UIText("UI_StatName_001"), 2), GameHost.Dump("PetChangeEffectPanel"));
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

		/// <summary>The hero's or helper's unit on the account (its pet slots and equipped pet).</summary>
		static JsonData Unit(int idx)
		{
			return HeroTests.Me().Map(Global.Manager.UI.Data.Unit[idx].isHelper ? "helpers" : "characters")[idx.ToString()];
		}

		static GameObject Slot(string state)
		{
			foreach (PetItem item in GameHost.Find(Grid).GetComponentsInChildren<PetItem>())
			{
				if (item.transform.Find(state).gameObject.activeSelf)
					return item.gameObject;
			}
			return null;
		}

		static void ClosePets()
		{
			GameHost.Click("GameInfoPanel/MainPanel/PanelSelecterGrp/Close");
			GameHost.Wait(1);
		}

		/// <summary>
		/// Pet view: the first locked slot opens for Pet_Inven[1].OpenDiamondCost diamonds
		/// (PetSlotUnlock); the lock button locks and unlocks the pet (PetLockUnlock), locked it cannot be released.
		/// </summary>
		[Fact]
		public void PetSlotUnlocksAndPetLocks()
		{
			GameHost.Start();
			long id = GivePet(1);
			int hero = ShownHero();
			Unit(hero)["petSlotUnlockCount"] = 0;
			if (Global.Manager.UI.Data.Unit[hero].isHelper)
				Global.Data.User.HelperInven[hero].petSlotUnlockCount = 0;
			else
				Global.Data.User.CharacterInven[hero].petSlotUnlockCount = 0;
			HeroTests.Give(ASSET.DIAMOND, 150);
			OpenPets();
			GameObject slot = Slot("Lock");
			Assert.Equal("100", slot.transform.Find("Lock/UnlockBtn/Cost").GetComponent<UILabel>().text);
			UICamera.Click(slot.transform.Find("Lock/UnlockBtn").gameObject);
			Assert.True(GameHost.RunUntil(() => GameServer.J.Int(Unit(hero), "petSlotUnlockCount") == 1, 5), GameHost.Dump("GameInfoPanel"));
			Assert.Equal("50", HeroTests.Me().Asset((int)ASSET.DIAMOND).ToString());
			Assert.Equal("50", Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString());
			Assert.True(slot.transform.Find("Empty").gameObject.activeSelf);

			ClickPet(id);
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Info + "LockBtn/Unlocked") != null, 2), GameHost.Dump("GameInfoPanel"));
			GameHost.Click(Info + "LockBtn");
			JsonData pet = HeroTests.Me().Map("pets")[id.ToString()];
			Assert.True(GameHost.RunUntil(() => (bool)pet["isLock"] && GameHost.Find(Info + "LockBtn/Locked") != null, 5), GameHost.Dump("GameInfoPanel"));
			Assert.False(GameHost.Find(Info + "ReleaseBtn").GetComponent<UIButton>().isEnabled);
			GameHost.Click(Info + "LockBtn");
			Assert.True(GameHost.RunUntil(() => !(bool)pet["isLock"] && GameHost.Find(Info + "LockBtn/Unlocked") != null, 5), GameHost.Dump("GameInfoPanel"));
			Assert.False(Global.Data.User.PetInven[id].isLock);
			ClosePets();
		}

		/// <summary>
		/// Pet view: the equip button puts a pet on its unit (PetEquip); on the helper, whose pet does
		/// not lead, the leader button takes the lead from the hero's pet (PetChangeLeader); a pet
		/// equipped in the leader's place leads in its stead.
		/// </summary>
		[Fact]
		public void EquippedPetTakesTheLead()
		{
			GameHost.Start();
			OpenPets();
			const string Units = "GameInfoPanel/MainPanel/CharSelecterGrp/GOItemGrid/";
			GameHost.Click(Units + "1");
			long a = GivePet(1), d = GivePet(1, 3001), e = GivePet(1, 3001);
			JsonData pets = HeroTests.Me().Map("pets");
			OpenPets();
			ClickPet(a);
			Equip(a);
			GameHost.Click(Units + "3001");
			Assert.True(GameHost.RunUntil(() => ShownHero() == 3001, 2), GameHost.Dump("GameInfoPanel"));
			ClickPet(d);
			Equip(d);
			Assert.True(GameHost.RunUntil(() => (bool)pets[a.ToString()]["equip"] && (bool)pets[d.ToString()]["equip"], 5), GameHost.Dump("GameInfoPanel"));
			Assert.Equal(d, GameServer.J.Long(Unit(3001), "equipPetId"));
			// The hero's pet leads (as the game's stats pick an equipped pet when none does).
			foreach (App.Net.Pet p in Global.Data.User.PetInven.Values)
				p.SetLeader(p.petId == a);
			foreach (string k in pets.Keys)
				pets[k]["leader"] = false;
			pets[a.ToString()]["leader"] = true;
			ClickPet(d);
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Info + "LeaderGrp/Check") == null, 2), GameHost.Dump("GameInfoPanel"));

			GameHost.Click(Info + "LeaderGrp/LeaderBtn");
			Assert.True(GameHost.RunUntil(() => (bool)pets[d.ToString()]["leader"] && !(bool)pets[a.ToString()]["leader"], 5), GameHost.Dump("GameInfoPanel"));
			Assert.NotNull(GameHost.Find(Info + "LeaderGrp/Check"));
			Assert.False(Global.Data.User.PetInven[a].leader);

			ClickPet(e);
			Equip(e);
			Assert.True(GameHost.RunUntil(() => (bool)pets[e.ToString()]["equip"], 5), GameHost.Dump("GameInfoPanel"));
			Assert.False((bool)pets[d.ToString()]["equip"]);
			Assert.True((bool)pets[e.ToString()]["leader"]);
			Assert.True(Global.Data.User.PetInven[e].leader);
			GameHost.Click(Units + "1");
			ClosePets();
		}

		static void Equip(long id)
		{
			foreach (PetItem item in GameHost.Find(Grid).GetComponentsInChildren<PetItem>())
			{
				if (item.PetId == id)
					UICamera.Click(item.transform.Find("Exist/Select/EquipBtn").gameObject);
			}
		}

		/// <summary>Eggs on the client (as a reward brings them) and the account alike; the count held.</summary>
		static int GiveEggs(int box, int count)
		{
			Global.Box.Arms.ApplyReward(new App.Net.RewardItem { type = (int)REWARD_TYPE.ARMS_BOX, count = count, value = box });
			HeroTests.Me().Map("boxInven")[box.ToString()] = Global.Data.User.BoxInven[box];
			return Global.Data.User.BoxInven[box];
		}

		static int Eggs(int box)
		{
			return GameServer.J.Int(HeroTests.Me().Map("boxInven"), box.ToString());
		}

		static void OpenEggTab()
		{
			// The side button shows with the first item; its hide tween ends before a show may start.
			GameHost.Wait(2);
			GameHost.Click(Inv + "RightSide/OpenBtn");
			GameHost.Click(Inv + "AnchorBottomMid/Taps/Tap2");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Inv + "AnchorBottomMid/EggSet/ScrollView/Grid/RewardInventoryItem") != null, 5), GameHost.Dump("RewardInventoryPanel"));
			// The show tween ends first: the side button hides with the last egg, which would stop it.
			GameHost.Wait(2);
		}

		/// <summary>
		/// Reward inventory: a focused egg (501) grades up to its Pet_EggUpgrade egg (502) for one egg
		/// potion (PetEggGradeUp); the all button grades up as many eggs as potions (PetEggGradeUpAll).
		/// </summary>
		[Fact]
		public void EggsGradeUpOneAndAll()
		{
			GameHost.Start();
			int eggs = GiveEggs(501, 3);
			HeroTests.Me().Map("boxInven")["502"] = Global.Data.User.BoxInven.ContainsKey(502) ? Global.Data.User.BoxInven[502] : 0;
			int gold = Eggs(502);
			HeroTests.Give(ASSET.PET_EGG_POTION, 1);
			OpenEggTab();
			foreach (RewardInventoryItem item in GameHost.Find(Inv + "AnchorBottomMid/EggSet/ScrollView/Grid").GetComponentsInChildren<RewardInventoryItem>())
			{
				if (item.Index == 501)
				{
					UICamera.Click(item.gameObject);
					break;
				}
			}
			GameHost.Click(Inv + "AnchorBottomMid/EggSet/Upgrade");
			Assert.True(GameHost.RunUntil(() => Eggs(502) == gold + 1, 5), GameHost.Dump("RewardInventoryPanel"));
			GameHost.Wait(1);
			Assert.Equal(eggs - 1, Eggs(501));
			Assert.Equal(eggs - 1, Global.Data.User.BoxInven[501]);
			Assert.Equal(gold + 1, Global.Data.User.BoxInven[502]);
			Assert.Equal("0", HeroTests.Me().Asset((int)ASSET.PET_EGG_POTION).ToString());
			Assert.NotNull(GameHost.Find(Inv + "AnchorBottomMid/EggSet/EggUpgradeInfoSet/Complete"));
			// Without a potion the all button shows its cover and sends nothing.
			Assert.NotNull(GameHost.Find(Inv + "AnchorBottomMid/EggSet/AllUpgrade/Disabled"));
			GameHost.Click(Inv + "AnchorBottomMid/EggSet/AllUpgrade");
			GameHost.Wait(1);
			Assert.Equal(gold + 1, Eggs(502));

			HeroTests.Give(ASSET.PET_EGG_POTION, 2);
			// The burst plays on the two graded-up slots: the first two 501 rows.
			var graded = GameHost.Find(Inv + "AnchorBottomMid/EggSet/ScrollView/Grid").GetComponentsInChildren<RewardInventoryItem>().Where(r => r.Index == 501).Take(2).ToList();
			GameHost.Click(Inv + "AnchorBottomMid/EggSet/AllUpgrade");
			Assert.True(GameHost.RunUntil(() => Eggs(502) == gold + 3, 5), GameHost.Dump("RewardInventoryPanel"));
			GameHost.Wait(1);
			Assert.All(graded, r => Assert.NotNull(r.transform.Find("eff_Donation")));
			Assert.Equal(eggs - 3, Eggs(501));
			Assert.Equal(eggs - 3, Global.Data.User.BoxInven[501]);
			Assert.Equal(gold + 3, Global.Data.User.BoxInven[502]);
			Assert.Equal("0", Global.Data.User.Assets[ASSET.PET_EGG_POTION].Value.ToString());
			HideInventory();
		}

		/// <summary>
		/// Reward inventory's all-hatch (PET_HATCH_PANEL): the chosen eggs hatch together
		/// (EggHatchingMulti) and EGG_OPEN_PANEL shows the pets one by one; with auto-release on for
		/// grade Normal the new pets go at once (PetReleaseMulti) and PET_AUTO_RELEASE_RESULT_PANEL shows.
		/// </summary>
		[Fact]
		public void AllHatchShowsThePetsOrReleasesThem()
		{
			GameHost.Start();
			// Two eggs only (other jobs pay eggs too): the all-hatch takes every chosen one.
			Global.Data.User.BoxInven[501] = 0;
			int eggs = GiveEggs(501, 2);
			int pets = HeroTests.Me().Map("pets").Count;
			OpenEggTab();
			GameHost.Click(Inv + "AnchorBottomMid/EggSet/AllHatch");
			const string H = "RewardInventoryHatchPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(H + "HatchBtn") != null, 5), GameHost.Dump(null));
			Transform egg = GameHost.Find(H + "EggGrid").transform.GetChild(0);
			Assert.Equal("x" + eggs, egg.Find("Amount").GetComponent<UILabel>().text);
			if (!egg.Find("Focused").gameObject.activeSelf)
				UICamera.Click(egg.gameObject);
			if (GameHost.Find(H + "AutoRelease/CheckBtn/Check") == null)
				GameHost.Click(H + "AutoRelease/CheckBtn");

			GameHost.Click(H + "HatchBtn");
			const string E = "EggOpenPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(E + "GOCloseBtn") != null, 5), GameHost.Dump(null));
			Assert.Equal(pets + eggs, HeroTests.Me().Map("pets").Count);
			Assert.Equal(0, Eggs(501));
			Assert.Equal(0, Global.Data.User.BoxInven[501]);
			Assert.Equal(string.Format(Global.Manager.UI.Util.UIText("UI_HATCH_RESULT_PET"), eggs), HeroTests.Text(E + "LBGuideNumOfPets"));
			Assert.True(GameHost.RunUntil(() => GameHost.Find(E + "GOItemGrid").GetComponentsInChildren<OpenEggGoodsItem>().Length == eggs, 15), GameHost.Dump("EggOpenPanel"));
			GameHost.Click(E + "GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("EggOpenPanel") == null, 5), GameHost.Dump(null));

			GiveEggs(501, 2);
			long drugs = (long)HeroTests.Me().Asset((int)ASSET.CHANGE_DRUG);
			GameHost.Click(H + "AutoRelease/CheckBtn");
			if (GameHost.RunUntil(() => GameHost.Find("PopupPanel/MainPanel/GOAlertBtn") != null, 2))
				GameHost.Click("PopupPanel/MainPanel/GOAlertBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(H + "AutoRelease/CheckBtn/Check") == null, 5), GameHost.Dump(null));
			GameHost.Click(H + "AutoRelease/Grades/ButtonNormal");
			GameHost.Click(H + "HatchBtn");
			const string R = "PetAutoReleaseResultPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(R + "CloseBtn") != null, 5), GameHost.Dump(null));
			Assert.Equal(0, Eggs(501));
			Assert.Equal(pets + eggs, HeroTests.Me().Map("pets").Count);
			Assert.Equal(pets + eggs, Global.Data.User.PetInven.Count);
			Assert.Equal(drugs + 2, (long)HeroTests.Me().Asset((int)ASSET.CHANGE_DRUG));
			Assert.Equal("x2", GameHost.Find(R + "Grid").transform.GetChild(0).Find("Count").GetComponent<UILabel>().text);
			GameHost.Click(R + "CloseBtn");
			GameHost.Click(H + "AutoRelease/CheckBtn");
			GameHost.Click(H + "CloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RewardInventoryHatchPanel") == null && GameHost.Find("PetAutoReleaseResultPanel") == null, 5), GameHost.Dump(null));
			HideInventory();
		}

		/// <summary>
		/// The all-hatch refuses while a unit's pet slots are full (PetUtil.HasFullPetSlot): the code's
		/// UI_Hatch_Fail question, whose yes shows that unit's pets; no egg is sent.
		/// </summary>
		[Fact]
		public void AllHatchSendsToAFullUnitsPetsFirst()
		{
			GameHost.Start();
			int slots = (int)Table.Manager.Inst.Reader.CONST["DefaultPetSlotCount"].Value + Global.Data.User.HelperInven[3001].petSlotUnlockCount;
			System.Collections.Generic.List<long> added = new System.Collections.Generic.List<long>();
			while (System.Linq.Enumerable.Count(Global.Data.User.PetInven.Values, p => p.preferredDealer == 3001) < slots)
				added.Add(GivePet(1, 3001));
			int eggs = GiveEggs(501, 1);
			OpenEggTab();
			GameHost.Click(Inv + "AnchorBottomMid/EggSet/AllHatch");
			const string H = "RewardInventoryHatchPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(H + "HatchBtn") != null, 5), GameHost.Dump(null));
			Transform egg = GameHost.Find(H + "EggGrid").transform.GetChild(0);
			if (!egg.Find("Focused").gameObject.activeSelf)
				UICamera.Click(egg.gameObject);
			GameHost.Click(H + "HatchBtn");
			const string C = "ConfirmPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(C + "GOBtnGrpReverse/GOYesBtnGrpReverse") != null, 5), GameHost.Dump(null));
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_Hatch_Fail"), HeroTests.Text(C + "LBMsg"));
			GameHost.Click(C + "GOBtnGrpReverse/GOYesBtnGrpReverse");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("RewardInventoryHatchPanel") == null && GameHost.Find(Grid) != null && ShownHero() == 3001, 5), GameHost.Dump(null));
			Assert.Equal(eggs, Eggs(501));
			foreach (long id in added)
			{
				Global.Data.User.RemovePet(id);
				HeroTests.Me().Map("pets").Remove(id.ToString());
			}
			GameHost.Click("GameInfoPanel/MainPanel/CharSelecterGrp/GOItemGrid/1");
			ClosePets();
			HideInventory();
		}

		// Mileage help: the pet mileage panel's info button opens PET_MILEAGE_INFO_PANEL, two
		// pages that Next steps through and wraps.
		[Fact]
		public void PetMileageHelpStepsThroughItsTwoPages()
		{
			GameHost.Start();
			HeroTests.Me().Account["capsuleKingdomStage"] = 2;
			PlanetTests.ClientAccount().capsuleKingdomStage = 2;
			JsonData mileage = new JsonData();
			mileage["planetIndex"] = 1;
			mileage["mileage"] = 0;
			HeroTests.Me().Map("petMileages")["1"] = mileage;
			Global.Data.User.PetMileageMap = NJson.Decode<App.Net.PetMileageMap>(HeroTests.Me().Map("petMileages").ToJson());
			Global.Manager.UI.Panel.loadedPanel[UI_PANEL.MAIN_PANEL].GetComponent<MainPanel>().SetRetrunBtnDisplay(Global.Manager.Battle.Now.StageNo);
			GameHost.Click("MainPanel/Container/MenuGrp/Planet");
			const string planets = "PlanetSelectionPanel/Container/ScrollView/Grid";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(planets) != null, 5), GameHost.Dump(null));
			UICamera.Click(GameHost.Find(planets).transform.GetChild(1).gameObject);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PlanetInfoPanel/MainPanel/MileageGrp/DetailBtn") != null, 5), GameHost.Dump(null));
			GameHost.Click("PlanetInfoPanel/MainPanel/MileageGrp/DetailBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PetMileagePanel/MainPanel/InfoBtn") != null, 5), GameHost.Dump(null));
			GameHost.Click("PetMileagePanel/MainPanel/InfoBtn");
			const string help = "PetMileageInfoPanel/MainPanel/";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(help + "LBTitle") != null, 5), GameHost.Dump(null));
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_PetPoint_8"), HeroTests.Text(help + "LBTitle"));
			Assert.StartsWith(Global.Manager.UI.Util.UIText("UI_PetPoint_10") + "\n\n", HeroTests.Text(help + "LBDesMimic"));
			GameHost.Click(help + "GONextBtn");
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_PetPoint_14"), HeroTests.Text(help + "LBTitle"));
			GameHost.Click(help + "GONextBtn");
			Assert.Equal(Global.Manager.UI.Util.UIText("UI_PetPoint_8"), HeroTests.Text(help + "LBTitle"));
			GameHost.Click(help + "GOCloseBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("PetMileageInfoPanel") == null, 5), GameHost.Dump(null));
			GameHost.Click("PetMileagePanel/MainPanel/CloseBtn");
			GameHost.Click("PlanetInfoPanel/MainPanel/CloseBtn");
			GameHost.Click("PlanetSelectionPanel/Container/CloseBtn");
			GameHost.Wait(1);
		}
	}
}
