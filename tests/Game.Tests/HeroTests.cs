using App.Enum;
using LitJson;
using Xunit;

namespace Game.Tests
{
	/// <summary>The hero jobs from the main screen's hero button.</summary>
	[Collection("Game")]
	public class HeroTests
	{
		internal const string Info = "GameInfoPanel/MainPanel/";

		/// <summary>The stored account of the game's user.</summary>
		internal static GameServer.Player Me()
		{
			return GameHost.Account;
		}

		/// <summary>The same amount on the account and on the client (as after a reward).</summary>
		internal static void Give(ASSET asset, long value)
		{
			Me().SetAsset((int)asset, value);
			Global.Data.User.Assets[asset].SetCost(new Core.BigInt.BigInteger(value).ToString());
		}

		internal static JsonData Hero(int idx)
		{
			return Me().Map("characters")[idx.ToString()];
		}

		internal static string Text(string path)
		{
			return GameHost.Find(path).GetComponent<UILabel>().text;
		}

		/// <summary>The hero screen in its CHAR view (the panel keeps its last view between opens).</summary>
		static void OpenHeroes()
		{
			GameHost.Start();
			if (GameHost.Find("GameInfoPanel") == null)
				GameHost.Click("MainPanel/Container/LBBtnGrp/CharPanelBtn");
			else
				GameHost.Click(Info + "TabGrp/GOTabCharacter");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(Info + "CharInfoGrp") != null, 5), GameHost.Dump(null));
			// The panel also keeps the hero picked last: the first hero is picked again.
			GameHost.Click(Info + "CharSelecterGrp/GOItemGrid/1");
		}

		static void Close()
		{
			GameHost.Click(Info + "PanelSelecterGrp/Close");
			GameHost.Wait(1);
		}

		static int SkillLevel()
		{
			JsonData passive = Hero(1)["passive"];
			return passive.ContainsKey("10001") ? (int)passive["10001"]["level"] : 0;
		}

		// A skill row's level-up button pays its karma (SkillLvUp) and the server keeps the level.
		[Fact]
		public void SkillLevelUpPaysKarma()
		{
			OpenHeroes();
			Give(ASSET.KARMA, 100);
			int before = SkillLevel();

			GameHost.Click(Info + "SkillSelecterGrp/Grid/10001/GOUpBtn");
			string shown = Info + "SkillSelecterGrp/Grid/10001/LBSkillLevel";
			Assert.True(GameHost.RunUntil(() => Text(shown) == "Lv." + (before + 1), 5), GameHost.Dump(Info + "SkillSelecterGrp"));
			Assert.True(GameHost.RunUntil(() => SkillLevel() == before + 1, 5));
			long cost = 10 * (before + 1);
			Assert.Equal((100 - cost).ToString(), Me().Asset((int)ASSET.KARMA).ToString());
			Assert.Equal(100 - cost, (long)Global.Data.User.Assets[ASSET.KARMA].Value.ToFloat());
			Close();
		}

		// Stats: the hero's face opens its stats panel with its name and stat rows.
		[Fact]
		public void FaceOpensTheStatsPanel()
		{
			OpenHeroes();
			GameHost.Click(Info + "CharInfoGrp/GOFaceIconGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("CharacterInfoPanel") != null, 5), GameHost.Dump(null));
			Assert.Equal("Hero", Text("CharacterInfoPanel/MainPanel/LBCharacterName"));
			string stats = GameHost.Dump("CharacterInfoPanel/MainPanel/GOScrollView/GOListTable/GOStateGrid");
			Assert.Contains("LBStatValue", stats);
			GameHost.Click("CharacterInfoPanel/MainPanel/GOCloseBtn");
			GameHost.Wait(1);
			Close();
		}

		// The grade-up panel pays the next grade's karma (Reborn.Cost) and shows the new grade.
		[Fact]
		public void GradeUpPaysKarma()
		{
			OpenHeroes();
			int grade = (int)Hero(1)["grade"];
			long cost = new long[] { 10, 40, 90, 160, 250 }[grade];
			Give(ASSET.KARMA, cost);
			GameHost.Click(Info + "CharInfoGrp/GOActiveBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("GradeUpPanel") != null, 5), GameHost.Dump(null));

			GameHost.Click("GradeUpPanel/MainPanel/BtnGrp/GradeUpBtn/GOActiveBtn");
			string shown = Info + "CharInfoGrp/GOFaceIconGrp/LBGrade";
			Assert.True(GameHost.RunUntil(() => Text(shown) == (grade + 1).ToString(), 5), GameHost.Dump("GradeUpPanel"));
			Assert.Equal(grade + 1, (int)Hero(1)["grade"]);
			Assert.Equal("0", Me().Asset((int)ASSET.KARMA).ToString());
			// Nothing left to pay with: the button turns to the code's "not enough karma" title.
			Assert.Equal("UI_Character_005", Text("GradeUpPanel/MainPanel/BtnGrp/GradeUpBtn/GOInactiveBtn/LBInactiveTitle"));
			GameHost.Click("GradeUpPanel/MainPanel/GOCloseBtn");
			GameHost.Wait(1);
			Close();
		}
		// A hero's grade multiplier is CHAR_GRADEUP_INC_PAR1 to the power of its grade as
		// the hero comes from the server, not only after a grade-up (own rows: PAR1 2, grade 3).
		[Fact]
		public void HeroFromTheServerHasItsGradeMultiplier()
		{
			var b = new Google.FlatBuffers.FlatBufferBuilder(256);
			var hero = new[] { TBL.Data.CCharacter.CreateCCharacter(b, ID: 1, Ani: 1) };
			byte[] character = Tables.Finish(b, TBL.Data.Character.CreateCharacter(b, TBL.Data.Character.CreateRowsVector(b, hero)).Value);
			b = new Google.FlatBuffers.FlatBufferBuilder(256);
			byte[] ani = Tables.Finish(b, TBL.Data.Ani.CreateAni(b, TBL.Data.Ani.CreateRowsVector(b, new[] { TBL.Data.CAni.CreateCAni(b, Idx: 1) })).Value);
			b = new Google.FlatBuffers.FlatBufferBuilder(256);
			var par = new[] { TBL.Data.CCONST.CreateCCONST(b, b.CreateString("CHAR_GRADEUP_INC_PAR1"), 2f) };
			byte[] consts = Tables.Finish(b, TBL.Data.CONST.CreateCONST(b, TBL.Data.CONST.CreateRowsVector(b, par)).Value);
			var manager = new Table.Manager();
			GameHost.SetTables(manager);
			try
			{
				Tables.Load(manager, new System.Collections.Generic.Dictionary<string, byte[]> { { "Character", character }, { "Ani", ani }, { "CONST", consts } });
				var unit = new App.Data.Unit(Core.Utils.NJson.Decode<App.Net.Character>("{\"idx\":1,\"grade\":\"3\",\"level\":\"1\"}"));
				Assert.Equal(8f, unit.GetGradeParam(unit.Grade));
			}
			finally
			{
				// The game's own tables back for the next test.
				GameHost.Start();
			}
		}

		// The COSTUME view's costume is bought with its price (Costume row) and then worn.
		[Fact]
		public void CostumeIsBoughtThenWorn()
		{
			OpenHeroes();
			Give(ASSET.DIAMOND, 100);
			Me().Map("costumeMap").Clear();
			Global.Data.User.CostumeMap.Clear();
			GameHost.Click(Info + "TabGrp/GOTabCostume");
			string item = Info + "CostumeSelecterGrp/Grid/101";
			Assert.Equal("100", Text(item + "/GOPriceGrp/LBPrice"));

			GameHost.Click(item);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("CostumeInfoPanel") != null, 5), GameHost.Dump(null));
			GameHost.Click("CostumeInfoPanel/MainPanel/GOOnlyBuyBtnGrp");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(item + "/GOHave") != null, 5), GameHost.Dump(null));
			Assert.Equal("0", Me().Asset((int)ASSET.DIAMOND).ToString());

			GameHost.Click(item);
			Assert.True(GameHost.RunUntil(() => GameHost.Find("CostumeInfoPanel/MainPanel/GOWearBtn") != null, 5), GameHost.Dump("CostumeInfoPanel"));
			GameHost.Click("CostumeInfoPanel/MainPanel/GOWearBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find(item + "/GOWearing") != null, 5), GameHost.Dump(null));
			Assert.Equal(101, (int)Hero(1)["costume"]);
			GameHost.Click(Info + "TabGrp/GOTabCharacter");
			Close();
		}

		// A held costume the Costume table no longer lists (9001) is passed over: the
		// COSTUME view still lists the hero's costume 101.
		[Fact]
		public void CostumeViewSkipsAHeldCostumeTheTableLacks()
		{
			OpenHeroes();
			Global.Data.User.CostumeMap.Set(new App.Net.Costume { idx = 9001, ttl = Global.Utils.Secs() + 3600 });
			try
			{
				GameHost.Click(Info + "TabGrp/GOTabCostume");
				Assert.NotNull(GameHost.Find(Info + "CostumeSelecterGrp/Grid/101"));
			}
			finally
			{
				Global.Data.User.CostumeMap.Remove("9001");
			}
			GameHost.Click(Info + "TabGrp/GOTabCharacter");
			Close();
		}
		const int Second = 1001;

		/// <summary>A second hero on the account and the client, as a weapon box's hero reward gives it
		/// (no shop in the tree sells heroes: CHARACTER_SHOP_PANEL is never shown), picked in the hero view.</summary>
		static void PickSecondHero()
		{
			if (!Me().Map("characters").ContainsKey(Second.ToString()))
				Me().Map("characters")[Second.ToString()] = JsonMapper.ToObject("{\"idx\":" + Second + ",\"grade\":1,\"level\":1,\"costume\":0,\"active\":{},\"passive\":{},\"standby\":{},\"weapon\":0,\"param\":\"\",\"petSlotUnlockCount\":0}");
			Global.Data.User.AddPC(Second);
			OpenHeroes();
			GameHost.Click(Info + "CharSelecterGrp/GOItemGrid/" + Second);
			Assert.True(GameHost.RunUntil(() => Text(Info + "CharInfoGrp/LBCharName") == "Dealer", 5));
		}

		// Party: a second hero joins the party (check mark on its icon, the stage begin
		// stores the slots) and leaves it again, which offers its karma reset.
		[Fact]
		public void SecondHeroJoinsAndLeavesTheParty()
		{
			PickSecondHero();
			string party = Info + "CharInfoGrp/GOPartyBtnGrp";
			GameHost.Click(party);
			Assert.True(Global.Data.User.PC.ContainsKey(Second));
			Assert.NotNull(GameHost.Find(Info + "CharSelecterGrp/GOItemGrid/" + Second + "/GOPartyCheckIcon"));
			Assert.Equal("UI_Character_007", Text(party + "/LBPartyInfo"));
			Assert.True(GameHost.RunUntil(() => Me().Account["slots"].ToJson().Contains(Second.ToString()), 120), "the party did not reach the server");

			GameHost.Click(party);
			Assert.False(Global.Data.User.PC.ContainsKey(Second));
			Assert.Equal("UI_Character_008", Text(party + "/LBPartyInfo"));
			Assert.NotNull(GameHost.Find(Info + "CharInfoGrp/GOSpiritGrp/GOSpiritBtnGrp"));
			Close();
		}

		// Karma reset: a hero out of the party gives its grades' karma back for the diamonds
		// of its grade (Reborn.KarmaInitPrice); the server puts it back to grade 0.
		[Fact]
		public void KarmaResetOfAHeroOutOfTheParty()
		{
			PickSecondHero();
			Me().Map("characters")[Second.ToString()]["grade"] = 1;
			Give(ASSET.DIAMOND, 100);
			Give(ASSET.KARMA, 0);
			GameHost.Click(Info + "CharInfoGrp/GOSpiritGrp/GOSpiritBtnGrp");
			Assert.Equal("10", Text("ReturnKarmaPanel/MainPanel/GOReturnBtn/LBReturnDiaCost"));
			GameHost.Click("ReturnKarmaPanel/MainPanel/GOReturnBtn");
			Assert.True(GameHost.RunUntil(() => GameHost.Find("ReturnKarmaPanel") == null, 5), "the reset did not finish");
			Assert.Equal(90, (int)Me().Asset((int)ASSET.DIAMOND));
			Assert.Equal(0, (int)Hero(Second)["grade"]);
			Assert.Equal(Me().Asset((int)ASSET.KARMA).ToString(), Global.Data.User.Assets[ASSET.KARMA].Value.ToString());
			Assert.True(Me().Asset((int)ASSET.KARMA) > 0);
			Close();
		}

		// The rules the hero view rests on: the last party hero cannot leave the party and has no karma
		// reset; without karma a skill's button is off and a tap neither pays nor sends anything.
		[Fact]
		public void PartyAndKarmaRules()
		{
			OpenHeroes();
			GameHost.Click(Info + "CharInfoGrp/GOPartyBtnGrp");
			Assert.True(Global.Data.User.PC.ContainsKey(1) && Global.Data.User.PC.Count == 1);
			Assert.Equal("UI_Character_007", Text(Info + "CharInfoGrp/GOPartyBtnGrp/LBPartyInfo"));
			Assert.Null(GameHost.Find(Info + "CharInfoGrp/GOSpiritGrp"));

			Give(ASSET.KARMA, 0);
			int before = SkillLevel();
			string button = Info + "SkillSelecterGrp/Grid/10001/GOUpBtn";
			Assert.False(GameHost.Find(button).GetComponent<UIButton>().isEnabled);
			GameHost.Click(button);
			GameHost.Wait(2);
			Assert.Equal(before, SkillLevel());
			Assert.Equal("Lv." + before, Text(Info + "SkillSelecterGrp/Grid/10001/LBSkillLevel"));
			Close();
		}
	}
}
