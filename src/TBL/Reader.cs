/*
 * Builds a full set of data tables from one Version in a single pass. The constructor looks up
 * each table's buffer by a string key and passes it to that table's own type, whose constructor
 * parses it and stores the rows. The results are exposed as readonly fields, so a Reader is a
 * fixed snapshot of the Version it was built from, and reading different data means building a new
 * Reader. Loading is eager and runs in sequence, so an exception from any lookup or table
 * constructor leaves the caller with no Reader at all.
 */
namespace TBL
{
	using Google.FlatBuffers;
	
	public class Reader
	{
		/// <summary>
		/// Each field is assigned only in the constructor below. For the table types derived from
		/// Dictionary, such as this one, readonly fixes only the reference: entries can still be
		/// added or removed through the field, and every holder of this Reader sees the change.
		/// AccountLv rows are keyed by their AccountLevel column rather than an Index or ID.
		/// </summary>
		public readonly AccountLv AccountLv;
		/// <summary>
		/// AccountReward rows are keyed by their Index column, so a lookup takes the row's Index
		/// value and not its position in the buffer.
		/// </summary>
		public readonly AccountReward AccountReward;
		/// <summary>
		/// Achievement rows are keyed by their ID column.
		/// </summary>
		public readonly Achievement Achievement;
		/// <summary>
		/// Active rows are keyed by their ID column, like Achievement.
		/// </summary>
		public readonly Active Active;
		/// <summary>
		/// ADShop is declared after Active and is also assigned after it in the constructor. ADShop
		/// rows are keyed by their Index column.
		/// </summary>
		public readonly ADShop ADShop;
		/// <summary>
		/// This and the remaining fields are loaded by the same one-line pattern in the
		/// constructor, with a key string spelled exactly like the field. How each table parses its
		/// buffer and which column it keys on is decided by its own type.
		/// </summary>
		public readonly AlphabetEvent AlphabetEvent;
		public readonly Ani Ani;
		public readonly Arms Arms;
		public readonly ArmsBox ArmsBox;
		public readonly ArmsBoxDesc ArmsBoxDesc;
		public readonly ArmsBoxStress ArmsBoxStress;
		public readonly ArmsLvUp ArmsLvUp;
		public readonly ArmsMythGain ArmsMythGain;
		public readonly ArmsPassive ArmsPassive;
		public readonly ArmsShop ArmsShop;
		public readonly ArmsTranscendence ArmsTranscendence;
		public readonly Billing Billing;
		public readonly BillingReward BillingReward;
		public readonly BonusCostWeight BonusCostWeight;
		public readonly Buff Buff;
		public readonly CandyReward CandyReward;
		public readonly Candy_Sum_Reward Candy_Sum_Reward;
		public readonly CapsuleAttend CapsuleAttend;
		public readonly CapsuleKingdom CapsuleKingdom;
		public readonly CapsuleKingdomReward CapsuleKingdomReward;
		public readonly ChangeableBox ChangeableBox;
		public readonly Character Character;
		/// <summary>
		/// The field and its key are both the all-caps name CONST. This matters because the lookup
		/// string must match letter for letter.
		/// </summary>
		public readonly CONST CONST;
		public readonly ContentPrice ContentPrice;
		public readonly Costume Costume;
		public readonly Costume_Ability Costume_Ability;
		public readonly Dialogue Dialogue;
		public readonly Dispel Dispel;
		public readonly DungeonData DungeonData;
		public readonly DungeonHold DungeonHold;
		public readonly DungeonLevelData DungeonLevelData;
		public readonly Effects Effects;
		public readonly Event Event;
		public readonly Explore Explore;
		public readonly FacebookShare FacebookShare;
		public readonly GoldDungeonReroll GoldDungeonReroll;
		public readonly Goldenbell Goldenbell;
		public readonly GoogleAchv GoogleAchv;
		public readonly GuildCandy GuildCandy;
		public readonly GuildCandyReward GuildCandyReward;
		public readonly GuildGold GuildGold;
		public readonly GuildIcon GuildIcon;
		/// <summary>
		/// Field names with underscores, like this one, keep the underscore in their key string
		/// too.
		/// </summary>
		public readonly Guild_Raid Guild_Raid;
		public readonly Help Help;
		public readonly Helper Helper;
		public readonly HotDeal HotDeal;
		public readonly IAP IAP;
		public readonly Language Language;
		public readonly LevelDesign LevelDesign;
		public readonly MimicBoxAni MimicBoxAni;
		public readonly MimicEvent MimicEvent;
		public readonly Mine Mine;
		public readonly MineADCapsule MineADCapsule;
		public readonly MineBonusChar MineBonusChar;
		public readonly MineCharEnhance MineCharEnhance;
		public readonly MineLevelData MineLevelData;
		public readonly MineLevelInfo MineLevelInfo;
		public readonly MineRank MineRank;
		public readonly MineRewardData MineRewardData;
		public readonly MineRewardInfo MineRewardInfo;
		public readonly Mission Mission;
		public readonly MissionCharBonus MissionCharBonus;
		public readonly MissionInfo MissionInfo;
		public readonly MissionReward MissionReward;
		public readonly MissionText MissionText;
		public readonly Monster Monster;
		public readonly OreChallenge OreChallenge;
		public readonly Passive Passive;
		/// <summary>
		/// The PetPoint_ fields each have their own key and buffer, and none of them reads another
		/// table's data.
		/// </summary>
		public readonly PetPoint_Hatch PetPoint_Hatch;
		public readonly PetPoint_PlanetInfo PetPoint_PlanetInfo;
		public readonly PetPoint_Release PetPoint_Release;
		public readonly PetPoint_Stage PetPoint_Stage;
		public readonly PetReleaseReward PetReleaseReward;
		public readonly Pets Pets;
		public readonly PetsLvUp PetsLvUp;
		public readonly PetsPassive PetsPassive;
		public readonly Pet_EggUpgrade Pet_EggUpgrade;
		public readonly Pet_Grade Pet_Grade;
		public readonly Pet_GradeRatio Pet_GradeRatio;
		public readonly Pet_Inven Pet_Inven;
		public readonly Pet_LookRatio Pet_LookRatio;
		public readonly Planet Planet;
		public readonly PlanetLevelDesign PlanetLevelDesign;
		public readonly PlanetStageData PlanetStageData;
		public readonly PlanetStageReward PlanetStageReward;
		public readonly PlanetStageReward2 PlanetStageReward2;
		public readonly Projectile Projectile;
		public readonly PvPReward PvPReward;
		public readonly Quest Quest;
		public readonly RandDialogue RandDialogue;
		public readonly Reborn Reborn;
		public readonly Reforgable Reforgable;
		public readonly ReforgeOptRate ReforgeOptRate;
		public readonly ReturnReward ReturnReward;
		public readonly Shop Shop;
		public readonly SkillLvUp SkillLvUp;
		public readonly SleepRewardBox SleepRewardBox;
		public readonly SleepTipRotation SleepTipRotation;
		public readonly Sound Sound;
		/// <summary>
		/// Spwan is used as spelled, both as the type name and as its lookup key, so renaming
		/// either one alone would break the lookup.
		/// </summary>
		public readonly Spwan Spwan;
		public readonly StageBG StageBG;
		public readonly StageData StageData;
		public readonly StageRanking StageRanking;
		public readonly StageReward StageReward;
		public readonly StageReward2 StageReward2;
		public readonly Standby Standby;
		public readonly StartDash StartDash;
		public readonly StillImage StillImage;
		public readonly TransLevelByReforge TransLevelByReforge;
		public readonly Tutorial Tutorial;
		public readonly UIText UIText;
		/// <summary>
		/// QuestRef is declared after UIText and is the last table assigned. Each field is reached
		/// by name, so its position in this list does not affect lookups.
		/// </summary>
		public readonly QuestRef QuestRef;
		
		/// <summary>
		/// Each line passes only the buffer found under one key to one table's constructor, and
		/// stores the result in the matching field. The order of the lines therefore decides which
		/// failure surfaces first when several tables are bad, and how much work is done before
		/// that failure. Adding a table takes three matching pieces: a field, a line here, and a
		/// key that the Version indexer can resolve to an object with a buf member.
		/// </summary>
		public Reader(Version version)
		{
			// Trace of one line: version["AccountLv"].buf goes to the AccountLv constructor, which
			// calls GetRootAsAccountLv, loops over RowsLength rows and adds each one under its
			// AccountLevel. With two rows both at level 5, the second Add throws
			// ArgumentException, the exception leaves this constructor, and none of the later
			// tables are read.
			this.AccountLv = new AccountLv(version["AccountLv"].buf);
			// The key string must match exactly, including case. A misspelled key here fails at
			// run time, not at compile time, because the key is just a string passed to the
			// Version indexer.
			this.AccountReward = new AccountReward(version["AccountReward"].buf);
			this.Achievement = new Achievement(version["Achievement"].buf);
			this.Active = new Active(version["Active"].buf);
			// ADShop is read after Active, matching the declaration order. Its rows land under
			// their Index values, so two rows with the same Index stop the whole load.
			this.ADShop = new ADShop(version["ADShop"].buf);
			// From this line on, each line loads a table whose parsing is defined in its own type.
			// Whatever that constructor throws propagates out of this one unchanged.
			this.AlphabetEvent = new AlphabetEvent(version["AlphabetEvent"].buf);
			this.Ani = new Ani(version["Ani"].buf);
			this.Arms = new Arms(version["Arms"].buf);
			this.ArmsBox = new ArmsBox(version["ArmsBox"].buf);
			this.ArmsBoxDesc = new ArmsBoxDesc(version["ArmsBoxDesc"].buf);
			this.ArmsBoxStress = new ArmsBoxStress(version["ArmsBoxStress"].buf);
			this.ArmsLvUp = new ArmsLvUp(version["ArmsLvUp"].buf);
			this.ArmsMythGain = new ArmsMythGain(version["ArmsMythGain"].buf);
			this.ArmsPassive = new ArmsPassive(version["ArmsPassive"].buf);
			this.ArmsShop = new ArmsShop(version["ArmsShop"].buf);
			this.ArmsTranscendence = new ArmsTranscendence(version["ArmsTranscendence"].buf);
			this.Billing = new Billing(version["Billing"].buf);
			this.BillingReward = new BillingReward(version["BillingReward"].buf);
			this.BonusCostWeight = new BonusCostWeight(version["BonusCostWeight"].buf);
			this.Buff = new Buff(version["Buff"].buf);
			this.CandyReward = new CandyReward(version["CandyReward"].buf);
			this.Candy_Sum_Reward = new Candy_Sum_Reward(version["Candy_Sum_Reward"].buf);
			this.CapsuleAttend = new CapsuleAttend(version["CapsuleAttend"].buf);
			this.CapsuleKingdom = new CapsuleKingdom(version["CapsuleKingdom"].buf);
			this.CapsuleKingdomReward = new CapsuleKingdomReward(version["CapsuleKingdomReward"].buf);
			this.ChangeableBox = new ChangeableBox(version["ChangeableBox"].buf);
			this.Character = new Character(version["Character"].buf);
			// Like every other table, CONST gets its own buffer, looked up under the upper-case
			// key "CONST".
			this.CONST = new CONST(version["CONST"].buf);
			this.ContentPrice = new ContentPrice(version["ContentPrice"].buf);
			this.Costume = new Costume(version["Costume"].buf);
			this.Costume_Ability = new Costume_Ability(version["Costume_Ability"].buf);
			this.Dialogue = new Dialogue(version["Dialogue"].buf);
			this.Dispel = new Dispel(version["Dispel"].buf);
			this.DungeonData = new DungeonData(version["DungeonData"].buf);
			this.DungeonHold = new DungeonHold(version["DungeonHold"].buf);
			this.DungeonLevelData = new DungeonLevelData(version["DungeonLevelData"].buf);
			this.Effects = new Effects(version["Effects"].buf);
			this.Event = new Event(version["Event"].buf);
			this.Explore = new Explore(version["Explore"].buf);
			this.FacebookShare = new FacebookShare(version["FacebookShare"].buf);
			this.GoldDungeonReroll = new GoldDungeonReroll(version["GoldDungeonReroll"].buf);
			this.Goldenbell = new Goldenbell(version["Goldenbell"].buf);
			this.GoogleAchv = new GoogleAchv(version["GoogleAchv"].buf);
			this.GuildCandy = new GuildCandy(version["GuildCandy"].buf);
			this.GuildCandyReward = new GuildCandyReward(version["GuildCandyReward"].buf);
			this.GuildGold = new GuildGold(version["GuildGold"].buf);
			this.GuildIcon = new GuildIcon(version["GuildIcon"].buf);
			// The underscore in "Guild_Raid" is part of the key and must stay in sync with the
			// field name.
			this.Guild_Raid = new Guild_Raid(version["Guild_Raid"].buf);
			this.Help = new Help(version["Help"].buf);
			this.Helper = new Helper(version["Helper"].buf);
			this.HotDeal = new HotDeal(version["HotDeal"].buf);
			this.IAP = new IAP(version["IAP"].buf);
			this.Language = new Language(version["Language"].buf);
			this.LevelDesign = new LevelDesign(version["LevelDesign"].buf);
			this.MimicBoxAni = new MimicBoxAni(version["MimicBoxAni"].buf);
			this.MimicEvent = new MimicEvent(version["MimicEvent"].buf);
			this.Mine = new Mine(version["Mine"].buf);
			this.MineADCapsule = new MineADCapsule(version["MineADCapsule"].buf);
			this.MineBonusChar = new MineBonusChar(version["MineBonusChar"].buf);
			this.MineCharEnhance = new MineCharEnhance(version["MineCharEnhance"].buf);
			this.MineLevelData = new MineLevelData(version["MineLevelData"].buf);
			this.MineLevelInfo = new MineLevelInfo(version["MineLevelInfo"].buf);
			this.MineRank = new MineRank(version["MineRank"].buf);
			this.MineRewardData = new MineRewardData(version["MineRewardData"].buf);
			this.MineRewardInfo = new MineRewardInfo(version["MineRewardInfo"].buf);
			this.Mission = new Mission(version["Mission"].buf);
			this.MissionCharBonus = new MissionCharBonus(version["MissionCharBonus"].buf);
			this.MissionInfo = new MissionInfo(version["MissionInfo"].buf);
			this.MissionReward = new MissionReward(version["MissionReward"].buf);
			this.MissionText = new MissionText(version["MissionText"].buf);
			this.Monster = new Monster(version["Monster"].buf);
			this.OreChallenge = new OreChallenge(version["OreChallenge"].buf);
			this.Passive = new Passive(version["Passive"].buf);
			this.PetPoint_Hatch = new PetPoint_Hatch(version["PetPoint_Hatch"].buf);
			this.PetPoint_PlanetInfo = new PetPoint_PlanetInfo(version["PetPoint_PlanetInfo"].buf);
			this.PetPoint_Release = new PetPoint_Release(version["PetPoint_Release"].buf);
			this.PetPoint_Stage = new PetPoint_Stage(version["PetPoint_Stage"].buf);
			this.PetReleaseReward = new PetReleaseReward(version["PetReleaseReward"].buf);
			// Pets is read right after PetReleaseReward and before the Pet_ tables. Every line
			// depends only on the Version and its own key, so these can be reordered without
			// changing the values stored.
			this.Pets = new Pets(version["Pets"].buf);
			this.PetsLvUp = new PetsLvUp(version["PetsLvUp"].buf);
			this.PetsPassive = new PetsPassive(version["PetsPassive"].buf);
			this.Pet_EggUpgrade = new Pet_EggUpgrade(version["Pet_EggUpgrade"].buf);
			this.Pet_Grade = new Pet_Grade(version["Pet_Grade"].buf);
			this.Pet_GradeRatio = new Pet_GradeRatio(version["Pet_GradeRatio"].buf);
			this.Pet_Inven = new Pet_Inven(version["Pet_Inven"].buf);
			this.Pet_LookRatio = new Pet_LookRatio(version["Pet_LookRatio"].buf);
			this.Planet = new Planet(version["Planet"].buf);
			this.PlanetLevelDesign = new PlanetLevelDesign(version["PlanetLevelDesign"].buf);
			this.PlanetStageData = new PlanetStageData(version["PlanetStageData"].buf);
			this.PlanetStageReward = new PlanetStageReward(version["PlanetStageReward"].buf);
			this.PlanetStageReward2 = new PlanetStageReward2(version["PlanetStageReward2"].buf);
			this.Projectile = new Projectile(version["Projectile"].buf);
			this.PvPReward = new PvPReward(version["PvPReward"].buf);
			this.Quest = new Quest(version["Quest"].buf);
			this.RandDialogue = new RandDialogue(version["RandDialogue"].buf);
			this.Reborn = new Reborn(version["Reborn"].buf);
			this.Reforgable = new Reforgable(version["Reforgable"].buf);
			this.ReforgeOptRate = new ReforgeOptRate(version["ReforgeOptRate"].buf);
			this.ReturnReward = new ReturnReward(version["ReturnReward"].buf);
			this.Shop = new Shop(version["Shop"].buf);
			this.SkillLvUp = new SkillLvUp(version["SkillLvUp"].buf);
			this.SleepRewardBox = new SleepRewardBox(version["SleepRewardBox"].buf);
			this.SleepTipRotation = new SleepTipRotation(version["SleepTipRotation"].buf);
			this.Sound = new Sound(version["Sound"].buf);
			// The key "Spwan" is spelled the same as the field and type. Correcting the spelling
			// in only one of the three places would break either the build or the lookup.
			this.Spwan = new Spwan(version["Spwan"].buf);
			this.StageBG = new StageBG(version["StageBG"].buf);
			// The stage tables below are separate keys and separate buffers. StageReward and
			// StageReward2 are loaded independently, and neither is derived from the other here.
			this.StageData = new StageData(version["StageData"].buf);
			this.StageRanking = new StageRanking(version["StageRanking"].buf);
			this.StageReward = new StageReward(version["StageReward"].buf);
			this.StageReward2 = new StageReward2(version["StageReward2"].buf);
			this.Standby = new Standby(version["Standby"].buf);
			this.StartDash = new StartDash(version["StartDash"].buf);
			this.StillImage = new StillImage(version["StillImage"].buf);
			this.TransLevelByReforge = new TransLevelByReforge(version["TransLevelByReforge"].buf);
			this.Tutorial = new Tutorial(version["Tutorial"].buf);
			// UIText is loaded under its own key like the others. A failure here discards every
			// table already built above, because the Reader is never returned.
			this.UIText = new UIText(version["UIText"].buf);
			// When this last assignment completes, every field holds an object made with new, so a
			// Reader that finishes construction has no null table field.
			this.QuestRef = new QuestRef(version["QuestRef"].buf);
		}
	}
}
