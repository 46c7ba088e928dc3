using System.Linq;
using App.Enum;
using Xunit;

namespace Game.Tests
{
	/// <summary>The weapon jobs from the main screen's weapon button.</summary>
	[Collection("Game")]
	public class WeaponTests
	{
		const string Info = HeroTests.Info + "WeaponInfoGrp/";

		/// <summary>The hero screen in its WEAPON view on the first hero's sword (weapon 101).</summary>
		static void OpenWeapons()
		{
			GameHost.Start();
			if (GameHost.Find("GameInfoPanel") == null)
				GameHost.Click("MainPanel/Container/LBBtnGrp/WeaponPanelBtn");
			else
				GameHost.Click(HeroTests.Info + "TabGrp/GOTabWeapon");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Info + "WeaponInfo") != null, 5), GameHost.Dump(null));
		}

		/// <summary>The first hero with a pet (as the pet view equips one), which a deck load makes the leader.</summary>
		static void EquipAPet()
		{
			if (!Global.Data.User.PetInven.Values.Any(p => p.equip))
			{
				long id = 9900;
				var pet = LitJson.JsonMapper.ToObject("{\"idx\":1,\"grade\":1,\"level\":1,\"petId\":9900,\"passiveList\":[],\"preferredDealer\":1,\"equip\":false,\"leader\":false,\"isLock\":false}");
				HeroTests.Me().Map("pets")[id.ToString()] = pet;
				Global.Box.Arms.ApplyReward(Core.Utils.NJson.Decode<App.Net.Pet>(pet.ToJson()));
				Global.Manager.UI.Data.Unit[1].Base.EquipPet(id);
			}
		}

		static void Close()
		{
			GameHost.Click(HeroTests.Info + "PanelSelecterGrp/Close");
			GameHost.Wait(1);
		}

		// The weapon view shows the hero's weapon, its stats and its mark in the list; a tap on
		// the list selects a weapon.
		[Fact]
		public void WeaponViewShowsTheEquippedWeapon()
		{
			OpenWeapons();
			int equipped = (int)HeroTests.Hero(1)["weapon"];
			Assert.Equal(equipped == 101 ? "Sword" : "Axe", HeroTests.Text(Info + "Info/NameGrp/NameLabelGrp/Label"));
			Assert.NotNull(GameHost.Find(Info + "WeaponInfo/EquipLabel"));
			Assert.Contains("UI_Arm_03", GameHost.Dump(Info + "StatsList"));
			Assert.NotNull(GameHost.Find((equipped - 100) + "/" + equipped + "/GOEquipGrp"));

			GameHost.Click("1/101");
			Assert.NotNull(GameHost.Find("1/101/GOSelectGrp"));
			Assert.Equal("Sword", HeroTests.Text(Info + "Info/NameGrp/NameLabelGrp/Label"));

			// The collection button lists what the weapons held give (ArmsPassive HAVE rows).
			GameHost.Click(HeroTests.Info + "WeaponSelecterGrp/CollectionBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ColletionPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("Hero", HeroTests.Text("ColletionPanel/MainPanel/LBFICharName"));
			Assert.Contains("UI_StatName", GameHost.Dump("ColletionPanel/MainPanel/GOItemGrid"));
			GameHost.Click("ColletionPanel/MainPanel/GOCloseBtn");
			GameHost.Wait(1);
			Close();
		}

		// Equip: a second weapon picked in the list and equipped from its upgrade panel is
		// the hero's weapon, also on the server (the equip goes in the wait queue).
		[Fact]
		public void EquipAnotherWeapon()
		{
			OpenWeapons();
			if (!HeroTests.Me().Map("weaponInven").ContainsKey("102"))
			{
				// As after a reward: the server's and the client's inventory get the axe.
				HeroTests.Me().Map("weaponInven")["102"] = LitJson.JsonMapper.ToObject("{\"_i\":102,\"_c\":1,\"_l\":1,\"_e\":0,\"_g\":0,\"_r\":[]}");
				Global.Data.User.AddWeaponInven(102, 1);
			}
			HeroTests.Give(ASSET.STONE, 0);
			GameHost.Click(HeroTests.Info + "TabGrp/GOTabCharacter");
			GameHost.Click(HeroTests.Info + "TabGrp/GOTabWeapon");
			GameHost.Click("2/102");
			Assert.Equal("Axe", HeroTests.Text(Info + "Info/NameGrp/NameLabelGrp/Label"));

			// Too few stones for its level-up: the upgrade panel still opens, with the equip button.
			GameHost.Click(Info + "WeaponEnchantGrp/StonLackGrp/EnchantBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponUpPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("UI_Arm_10", HeroTests.Text("WeaponUpPanel/MainPanel/BtnGrp/DisableEnchantBtn/Title"));
			GameHost.Click("WeaponUpPanel/MainPanel/BtnGrp/EquipBtn");
			Assert.NotNull(GameHost.Find("WeaponUpPanel/MainPanel/BtnGrp/UnequipBtn"));
			Assert.True(GameHost.RunUntil(() => (int)HeroTests.Hero(1)["weapon"] == 102, 15), GameHost.Dump(null));
			GameHost.Click("WeaponUpPanel/MainPanel/BtnGrp/CloseBtn");
			GameHost.Wait(1);
			Assert.NotNull(GameHost.Find("2/102/GOEquipGrp"));
			Close();
		}

		// The upgrade panel takes the level's stones and pieces (ArmsLvUp) for one level more.
		[Fact]
		public void UpgradeTakesStonesAndPieces()
		{
			OpenWeapons();
			HeroTests.Give(ASSET.STONE, 10);
			var weapon = HeroTests.Me().Map("weaponInven")["101"];
			int level = (int)weapon["_l"];
			weapon["_c"] = 1;
			Global.Data.User.WeaponInven["101"].SetCount(1);
			GameHost.Click(HeroTests.Info + "TabGrp/GOTabCharacter");
			GameHost.Click(HeroTests.Info + "TabGrp/GOTabWeapon");

			GameHost.Click(Info + "WeaponEnchantGrp/EnchantGrp/EnchantBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponUpPanel") != null, 5), GameHost.Dump(null));
			GameHost.Click("WeaponUpPanel/MainPanel/BtnGrp/EnchantBtn");
			string shown = "WeaponUpPanel/MainPanel/InfoGrp/WeaponInfo/LevelLabelGrp/Label";
			Assert.True(GameHost.RunUntil(() => HeroTests.Text(shown) == (level + 1).ToString(), 5), GameHost.Dump("WeaponUpPanel"));
			Assert.Equal(level + 1, (int)weapon["_l"]);
			Assert.Equal(0, (int)weapon["_c"]);
			Assert.Equal("0", HeroTests.Me().Asset((int)ASSET.STONE).ToString());
			// Nothing left to pay with: the code's own "not enough stones" title on the disabled button.
			Assert.Equal("UI_Arm_10", HeroTests.Text("WeaponUpPanel/MainPanel/BtnGrp/DisableEnchantBtn/Title"));
			GameHost.Click("WeaponUpPanel/MainPanel/BtnGrp/CloseBtn");
			GameHost.Wait(1);
			Close();
		}

		// From party level 100 the list's transcendence button opens the daily draw; the first
		// draw of the day is free and deals held weapons as cards with their raise price.
		[Fact]
		public void TranscendenceDrawDealsHeldWeapons()
		{
			var field = typeof(App.Data.User).GetField("account", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			GameHost.Start();
			var account = (App.Net.Account)field.GetValue(Global.Data.User);
			int level = account.partyLv;
			try
			{
				// As after the party's level-ups: the account and the client at level 100.
				HeroTests.Me().Account["partyLv"] = 100;
				account.partyLv = 100;
				HeroTests.Me().Account["transcendence"]["date"] = 0;
				Global.Data.User.Transcendence.date = 0;
				OpenWeapons();
				GameHost.Click(HeroTests.Info + "TabGrp/GOTabCharacter");
				GameHost.Click(HeroTests.Info + "TabGrp/GOTabWeapon");
				GameHost.Click(HeroTests.Info + "WeaponSelecterGrp/TransBtnGrp");
				const string main = "WeaponTransPanel/MainPanel/ContentMainGrp/";
				Assert.True(GameHost.RunUntil(() => GameHost.Find(main + "ReadyGrp/TransReadyBtnGrp") != null, 5), GameHost.Dump(null));
				Assert.Equal("UI_TRANS_05", HeroTests.Text(main + "ReadyGrp/TransReadyBtnGrp/LBReadyBtn"));
				GameHost.Click(main + "ReadyGrp/TransReadyBtnGrp");
				Assert.True(GameHost.RunUntil(() => GameHost.Find(main + "ChooseGrp/Btn1") != null, 10), GameHost.Dump("WeaponTransPanel"));
				Assert.Equal(1, (int)HeroTests.Me().Account["transcendence"]["reset"]);
				Assert.Equal(Global.Data.User.Transcendence.items.Count, HeroTests.Me().Account["transcendence"]["items"].Count);
				Assert.Equal("100", HeroTests.Text(main + "ChooseGrp/Btn1/DiaGachaGrp/DiaValueBg/LbDiaValue"));
				GameHost.Click("WeaponTransPanel/MainPanel/TitleGrp/GOCloseBtn");
				GameHost.Wait(1);
			}
			finally
			{
				HeroTests.Me().Account["partyLv"] = level;
				account.partyLv = level;
			}
			Close();
		}

		// Buy: a drawn card opens the raise panel at the card's price; the buy raises the
		// weapon's grade on the account for the diamonds, the card leaves the draw and the panel
		// redraws in its after state (success bubble, no buy button).
		[Fact]
		public void TranscendenceBuyRaisesTheDrawnWeapon()
		{
			var field = typeof(App.Data.User).GetField("account", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			GameHost.Start();
			var account = (App.Net.Account)field.GetValue(Global.Data.User);
			int level = account.partyLv;
			var diamonds = HeroTests.Me().Asset((int)ASSET.DIAMOND);
			LitJson.JsonData weapon = null;
			int idx = 0, grade = 0;
			try
			{
				HeroTests.Me().Account["partyLv"] = 100;
				account.partyLv = 100;
				HeroTests.Me().Account["transcendence"]["date"] = 0;
				Global.Data.User.Transcendence.date = 0;
				OpenWeapons();
				HeroTests.Give(ASSET.DIAMOND, 1000);
				GameHost.Click(HeroTests.Info + "TabGrp/GOTabCharacter");
				GameHost.Click(HeroTests.Info + "TabGrp/GOTabWeapon");
				GameHost.Click(HeroTests.Info + "WeaponSelecterGrp/TransBtnGrp");
				const string main = "WeaponTransPanel/MainPanel/ContentMainGrp/";
				Assert.True(GameHost.RunUntil(() => GameHost.Find(main + "ReadyGrp/TransReadyBtnGrp") != null, 5), GameHost.Dump(null));
				GameHost.Click(main + "ReadyGrp/TransReadyBtnGrp");
				Assert.True(GameHost.RunUntil(() => GameHost.Find(main + "ChooseGrp/Btn1") != null, 10), GameHost.Dump("WeaponTransPanel"));
				idx = Global.Data.User.Transcendence.items[0];
				weapon = HeroTests.Me().Map("weaponInven")[idx.ToString()];
				grade = (int)weapon["_g"];
				string price = HeroTests.Text(main + "ChooseGrp/Btn1/DiaGachaGrp/DiaValueBg/LbDiaValue");
				GameHost.Click(main + "ChooseGrp/Btn1");
				const string res = "WeaponTransResultPanel/MainPanel/";
				Assert.True(GameHost.RunUntil(() => GameHost.Find(res + "BottomGrp/TransBtn") != null, 5), GameHost.Dump(null));
				Assert.Equal(price, HeroTests.Text(res + "BottomGrp/TransBtn/BtnGrp/LabelGrp/Label"));
				GameHost.Click(res + "BottomGrp/TransBtn");
				Assert.True(GameHost.RunUntil(() => GameHost.Find(res + "GOTransSuccessGrp") != null, 5), GameHost.Dump("WeaponTransResultPanel"));
				Assert.Equal("UI_TRANS_18", HeroTests.Text(res + "GOTransSuccessGrp/SPriteSuccessBubble/LBTransSuccess"));
				Assert.Null(GameHost.Find(res + "BottomGrp/TransBtn"));
				Assert.Equal(grade + 1, (int)weapon["_g"]);
				Assert.Equal((1000 - int.Parse(price)).ToString(), HeroTests.Me().Asset((int)ASSET.DIAMOND).ToString());
				Assert.DoesNotContain(idx, Global.Data.User.Transcendence.items);
				GameHost.Click(res + "BtnGrp/CloseBtn");
				GameHost.Wait(1);
				GameHost.Click("WeaponTransPanel/MainPanel/TitleGrp/GOCloseBtn");
				GameHost.Wait(1);
			}
			finally
			{
				HeroTests.Me().Account["partyLv"] = level;
				account.partyLv = level;
				HeroTests.Give(ASSET.DIAMOND, (long)diamonds);
				if (weapon != null && (int)weapon["_g"] != grade)
				{
					weapon["_g"] = grade;
					Global.Data.User.WeaponInven[idx].SetGrade(grade);
				}
			}
			Close();
		}

		// The deck panel saves each hero's weapon in slot 1; the slot then has a deck to load.
		[Fact]
		public void DeckSaveKeepsTheWeapons()
		{
			OpenWeapons();
			GameHost.Click(HeroTests.Info + "TabGrp/GOTabWPSelect");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponSavePanel") != null, 5), GameHost.Dump(null));
			GameHost.Click("WeaponSavePanel/MainPanel/Slot1/GOSlot1SaveBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ShortTimeMsgPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("UI_SaveDeck_007", HeroTests.Text("ShortTimeMsgPanel/MainPanel/LBMsg"));
			Assert.Equal(Global.Data.User.CharacterInven["1"].weapon, (int)HeroTests.Me().Map("decks")["1"]["items"]["1"]);
			Assert.Null(GameHost.Find("WeaponSavePanel/MainPanel/Slot1/GOSlot1LoadCover"));
			GameHost.Click("WeaponSavePanel/MainPanel/GOCloseBtn");
			GameHost.Wait(2);
			Close();
		}

		// Load: a saved deck puts its weapons back on the heroes and names itself; the hero's
		// pet (equipped here as the pet view does) becomes the leader.
		[Fact]
		public void DeckLoadEquipsTheSavedWeapons()
		{
			OpenWeapons();
			EquipAPet();
			int weapon = (int)HeroTests.Hero(1)["weapon"];
			GameHost.Click(HeroTests.Info + "TabGrp/GOTabWPSelect");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponSavePanel") != null, 5), GameHost.Dump(null));
			GameHost.Click("WeaponSavePanel/MainPanel/Slot1/GOSlot1SaveBtn");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.IsAbleUseDeck(1), 5), GameHost.Dump(null));
			GameHost.RunUntil(() => GameHost.Find("ShortTimeMsgPanel") == null, 10);
			int other = weapon == 101 ? 102 : 101;
			if (Global.Data.User.WeaponInven.ContainsKey(other))
				Global.Manager.UI.Data.Unit[1].Base.SetWeapon(other);
			GameHost.Click("WeaponSavePanel/MainPanel/Slot1/GOSlot1LoadBtn");
			string msg = "ShortTimeMsgPanel/MainPanel/LBMsg";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(msg) != null && HeroTests.Text(msg) == "UI_SaveDeck_011", 5), GameHost.Dump(null));
			Assert.Contains(Global.Data.User.PetInven.Values, p => p.leader);
			// The equip goes out in the wait queue: the server's hero has the deck's weapon again.
			Assert.True(GameHost.RunUntil(() => (int)HeroTests.Hero(1)["weapon"] == weapon, 15), GameHost.Dump(null));
			GameHost.Click("WeaponSavePanel/MainPanel/GOCloseBtn");
			GameHost.Wait(2);
			Close();
		}

		// Load as on a new account, with no pet at all: the saved deck loads and names itself.
		[Fact]
		public void DeckLoadWithoutAPet()
		{
			OpenWeapons();
			var pets = Global.Data.User.PetInven.ToList();
			var units = Global.Data.User.CharacterInven.Values.Concat<App.Net.Character>(Global.Data.User.HelperInven.Values).ToDictionary(c => c, c => c.equipPetId);
			Global.Data.User.PetInven.Clear();
			foreach (var c in units.Keys)
				c.equipPetId = 0;
			try
			{
				GameHost.Click(HeroTests.Info + "TabGrp/GOTabWPSelect");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponSavePanel") != null, 5), GameHost.Dump(null));
				string msg = "ShortTimeMsgPanel/MainPanel/LBMsg";
				GameHost.RunUntil(() => GameHost.Find("ShortTimeMsgPanel") == null, 10);
				GameHost.Click("WeaponSavePanel/MainPanel/Slot1/GOSlot1SaveBtn");
				Assert.True(GameHost.RunUntil(() => GameHost.Find(msg) != null && HeroTests.Text(msg) == "UI_SaveDeck_007", 5), GameHost.Dump(null));
				GameHost.RunUntil(() => GameHost.Find("ShortTimeMsgPanel") == null, 10);
				GameHost.Click("WeaponSavePanel/MainPanel/Slot1/GOSlot1LoadBtn");
				Assert.True(GameHost.RunUntil(() => GameHost.Find(msg) != null && HeroTests.Text(msg) == "UI_SaveDeck_011", 5), GameHost.Dump(null));
				GameHost.Click("WeaponSavePanel/MainPanel/GOCloseBtn");
				GameHost.Wait(2);
			}
			finally
			{
				foreach (var kv in pets)
					Global.Data.User.PetInven[kv.Key] = kv.Value;
				foreach (var kv in units)
					kv.Key.equipPetId = kv.Value;
			}
			Close();
		}

		// Quick switch: once the fusion slot (1001) holds a deck, the stage's weapon
		// selecter lists the saved decks; picking slot 1 equips its weapon again (server too).
		[Fact]
		public void QuickSwitchLoadsASavedDeck()
		{
			OpenWeapons();
			EquipAPet();
			int weapon = (int)HeroTests.Hero(1)["weapon"];
			GameHost.Click(HeroTests.Info + "TabGrp/GOTabWPSelect");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponSavePanel") != null, 5), GameHost.Dump(null));
			GameHost.Click("WeaponSavePanel/MainPanel/Slot1001/GOSlot1001SaveBtn");
			Assert.True(GameHost.RunUntil(() => Global.Data.User.Decks.ContainsKey(1001), 5), GameHost.Dump(null));
			HeroTests.Me().Map("decks")["1"] = LitJson.JsonMapper.ToObject("{}");
			GameHost.Click("WeaponSavePanel/MainPanel/Slot1/GOSlot1SaveBtn");
			Assert.True(GameHost.RunUntil(() => HeroTests.Me().Map("decks")["1"].ContainsKey("items"), 5), GameHost.Dump(null));
			GameHost.Click("WeaponSavePanel/MainPanel/GOCloseBtn");
			GameHost.Wait(2);
			Close();

			// The hero holds another weapon, on the server and the client.
			int other = weapon == 101 ? 102 : 101;
			if (!Global.Data.User.WeaponInven.ContainsKey(other))
			{
				HeroTests.Me().Map("weaponInven")[other.ToString()] = LitJson.JsonMapper.ToObject("{\"_i\":" + other + ",\"_c\":1,\"_l\":1,\"_e\":0,\"_g\":0,\"_r\":[]}");
				Global.Data.User.AddWeaponInven(other, 1);
			}
			HeroTests.Hero(1)["weapon"] = other;
			Global.Manager.UI.Data.Unit[1].Base.SetWeapon(other);

			// What the stage scene's start shows.
			Global.Manager.UI.Panel.ShowPanel(UI_PANEL.WEAPON_SELECT_PANEL, 232f, -90f);
			const string Sel = "WeaponSetSelecter/Container/WPSelect/";
			GameHost.Click(Sel + "GOWPSelectOpenBtn");
			Assert.NotNull(GameHost.Find(Sel + "GOWPSelectGrp/GOSelect1Btn"));
			GameHost.Click(Sel + "GOWPSelectGrp/GOSelect1Btn");
			string msg = "ShortTimeMsgPanel/MainPanel/LBMsg";
			Assert.True(GameHost.RunUntil(() => GameHost.Find(msg) != null && HeroTests.Text(msg) == "UI_SaveDeck_011", 5), GameHost.Dump(null));
			Assert.Null(GameHost.Find(Sel + "GOWPSelectGrp"));
			Assert.Equal(weapon, Global.Data.User.CharacterInven["1"].weapon);
			Assert.True(GameHost.RunUntil(() => (int)HeroTests.Hero(1)["weapon"] == weapon, 15), GameHost.Dump(null));
			GameHost.RunUntil(() => GameHost.Find("ShortTimeMsgPanel") == null, 10);
		}

		// Quick switch of a deck whose leader pet has since gone (released), on a hero now without a
		// pet: the deck still loads and names itself, and no pet is made leader.
		[Fact]
		public void QuickSwitchLoadsADeckWhoseLeaderPetIsGone()
		{
			GameHost.Start();
			var decks = Global.Data.User.Decks.ToList();
			var pets = Global.Data.User.PetInven.ToList();
			var units = Global.Data.User.CharacterInven.Values.Concat<App.Net.Character>(Global.Data.User.HelperInven.Values).ToDictionary(c => c, c => c.equipPetId);
			var deck = new App.Net.Deck { name = "" };
			deck.items.Add(1, Global.Data.User.CharacterInven["1"].weapon);
			deck._savedPets.Add(1, new App.Net.SavedPetInfo(9999, true));
			Global.Data.User.AddDeck(1, deck);
			if (!Global.Data.User.IsAbleUseDeck(1001))
				Global.Data.User.AddDeck(1001, deck);
			Global.Data.User.PetInven.Clear();
			foreach (var c in units.Keys)
				c.equipPetId = 0;
			try
			{
				Global.Manager.UI.Panel.ShowPanel(UI_PANEL.WEAPON_SELECT_PANEL, 232f, -90f);
				const string Sel = "WeaponSetSelecter/Container/WPSelect/";
				GameHost.Click(Sel + "GOWPSelectOpenBtn");
				GameHost.Click(Sel + "GOWPSelectGrp/GOSelect1Btn");
				string msg = "ShortTimeMsgPanel/MainPanel/LBMsg";
				Assert.True(GameHost.RunUntil(() => GameHost.Find(msg) != null && HeroTests.Text(msg) == "UI_SaveDeck_011", 5), GameHost.Dump(null));
				Assert.Null(GameHost.Find(Sel + "GOWPSelectGrp"));
			}
			finally
			{
				foreach (var kv in pets)
					Global.Data.User.PetInven[kv.Key] = kv.Value;
				foreach (var kv in units)
					kv.Key.equipPetId = kv.Value;
				Global.Data.User.Decks.Clear();
				foreach (var kv in decks)
					Global.Data.User.Decks[kv.Key] = kv.Value;
			}
			GameHost.RunUntil(() => GameHost.Find("ShortTimeMsgPanel") == null, 10);
		}

		// Deck name: a name typed in slot 1's input goes out on its submit (the return key);
		// the slot's label and the account then hold it. An empty name sends nothing.
		[Fact]
		public void DeckNameSubmitNamesTheSlot()
		{
			OpenWeapons();
			GameHost.Click(HeroTests.Info + "TabGrp/GOTabWPSelect");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponSavePanel") != null, 5), GameHost.Dump(null));
			LitJson.JsonData decks = HeroTests.Me().Map("decks");
			LitJson.JsonData saved = decks.ContainsKey("1") ? decks["1"] : null;
			System.Func<App.Net.Deck> deck = () => Global.Data.User.Decks.ContainsKey(1) ? Global.Data.User.Decks[1] : null;
			App.Net.Deck before = deck();
			UIInput input = GameHost.Find("WeaponSavePanel/MainPanel/Slot1/GOSlot1NameInput").GetComponent<UIInput>();
			input.Submit();
			GameHost.Wait(1);
			Assert.Same(before, deck());
			input.value = "Boss Set";
			input.Submit();
			Assert.True(GameHost.RunUntil(() => HeroTests.Text("WeaponSavePanel/MainPanel/Slot1/LBSlot1Name") == "Boss Set", 5), GameHost.Dump(null));
			Assert.Equal("Boss Set", (string)decks["1"]["name"]);
			Assert.Equal(string.Empty, input.value);

			if (saved == null)
				((System.Collections.IDictionary)decks).Remove("1");
			else
				decks["1"] = saved;
			if (before == null)
				Global.Data.User.Decks.Remove("1");
			else
				Global.Data.User.AddDeck(1, before);
			GameHost.Click("WeaponSavePanel/MainPanel/GOCloseBtn");
			GameHost.Wait(2);
			Close();
		}

		// Deck help: the deck panel's info button opens WEAPON_SAVE_INFO_PANEL; its withdraw
		// button closes it like its close button, also when opened again.
		[Fact]
		public void DeckHelpClosesByEitherButton()
		{
			OpenWeapons();
			GameHost.Click(HeroTests.Info + "TabGrp/GOTabWPSelect");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponSavePanel/MainPanel/GOInfoBtn") != null, 5), GameHost.Dump(null));
			foreach (string button in new[] { "GOWithdrawBtn", "GOCloseBtn" })
			{
				GameHost.Click("WeaponSavePanel/MainPanel/GOInfoBtn");
				Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponSaveInfoPanel/MainPanel/" + button) != null, 5), GameHost.Dump(null));
				GameHost.Click("WeaponSaveInfoPanel/MainPanel/" + button);
				Assert.True(GameHost.RunUntil(() => GameHost.Find("WeaponSaveInfoPanel") == null, 5), GameHost.Dump(null));
			}
			Assert.NotNull(GameHost.Find("WeaponSavePanel"));
			GameHost.Click("WeaponSavePanel/MainPanel/GOCloseBtn");
			GameHost.Wait(2);
			Close();
		}
	}
}
