/*
 * Loads a fixed set of game data sheets once and hands them out through read-only properties. The
 * constructor takes a map of sheet entries and looks up each sheet's entry by a string key. It
 * passes that entry to the shared Manager instance's readFromFile, then builds the matching Sheet
 * type from what is read. Each result is kept in a readonly field, so the sheets are fixed for the
 * life of a Data object, and the properties return those stored values without loading anything
 * again. Callers pay the whole read cost once, at construction, and the Manager singleton must be
 * usable before a Data object is created.
 */
namespace Table
{
	/// <summary>
	/// Keeps one protected field and one public property per sheet type. Adding or removing a sheet
	/// means changing three places that must agree: the field, its line in the constructor, and its
	/// property. Because the fields are protected, a derived class can use the loaded sheets
	/// directly instead of going through the properties.
	/// </summary>
	public class Data
	{
		/// <summary>
		/// None of these fields has an initializer, and each is assigned in the constructor below.
		/// Because they are readonly, that constructor is the only place that can set them, and
		/// their values cannot be swapped for others afterward.
		/// </summary>
		protected readonly Sheet.AccountLv m_AccountLv;
		protected readonly Sheet.Achievement m_Achievement;
		protected readonly Sheet.Active m_Active;
		protected readonly Sheet.Ani m_Ani;
		protected readonly Sheet.Arms m_Arms;
		protected readonly Sheet.ArmsBox m_ArmsBox;
		protected readonly Sheet.ArmsBox2 m_ArmsBox2;
		protected readonly Sheet.ArmsBoxDesc m_ArmsBoxDesc;
		protected readonly Sheet.ArmsLvUp m_ArmsLvUp;
		protected readonly Sheet.ArmsPassive m_ArmsPassive;
		protected readonly Sheet.ArmsShop m_ArmsShop;
		protected readonly Sheet.ArmsTranscendence m_ArmsTranscendence;
		protected readonly Sheet.Billing m_Billing;
		protected readonly Sheet.Buff m_Buff;
		protected readonly Sheet.CandyReward m_CandyReward;
		protected readonly Sheet.Candy_Sum_Reward m_Candy_Sum_Reward;
		protected readonly Sheet.Character m_Character;
		protected readonly Sheet.CONST m_CONST;
		protected readonly Sheet.ContentPrice m_ContentPrice;
		protected readonly Sheet.Dialogue m_Dialogue;
		protected readonly Sheet.DungeonData m_DungeonData;
		protected readonly Sheet.DungeonLevelData m_DungeonLevelData;
		protected readonly Sheet.Effects m_Effects;
		protected readonly Sheet.FacebookShare m_FacebookShare;
		protected readonly Sheet.Goldenbell m_Goldenbell;
		protected readonly Sheet.GoogleAchv m_GoogleAchv;
		protected readonly Sheet.GuildCandy m_GuildCandy;
		protected readonly Sheet.GuildCandyReward m_GuildCandyReward;
		protected readonly Sheet.GuildIcon m_GuildIcon;
		protected readonly Sheet.Helper m_Helper;
		protected readonly Sheet.HotDeal m_HotDeal;
		protected readonly Sheet.IAP m_IAP;
		protected readonly Sheet.Language m_Language;
		protected readonly Sheet.LevelDesign m_LevelDesign;
		protected readonly Sheet.MimicBoxAni m_MimicBoxAni;
		protected readonly Sheet.MimicEvent m_MimicEvent;
		protected readonly Sheet.Monster m_Monster;
		protected readonly Sheet.Passive m_Passive;
		protected readonly Sheet.Projectile m_Projectile;
		protected readonly Sheet.PvPReward m_PvPReward;
		protected readonly Sheet.Quest m_Quest;
		protected readonly Sheet.QuestRef m_QuestRef;
		protected readonly Sheet.RandDialogue m_RandDialogue;
		protected readonly Sheet.Reborn m_Reborn;
		protected readonly Sheet.Shop m_Shop;
		protected readonly Sheet.SkillLvUp m_SkillLvUp;
		protected readonly Sheet.Sound m_Sound;
		/// <summary>
		/// The type here is spelled Spwan. The constructor uses that same spelling as its lookup
		/// key, so the entry in items has to carry that exact name.
		/// </summary>
		protected readonly Sheet.Spwan m_Spwan;
		protected readonly Sheet.StageBG m_StageBG;
		protected readonly Sheet.StageData m_StageData;
		protected readonly Sheet.StageHp m_StageHp;
		protected readonly Sheet.StageReward m_StageReward;
		protected readonly Sheet.StageReward2 m_StageReward2;
		protected readonly Sheet.StillImage m_StillImage;
		protected readonly Sheet.UIText m_UIText;

		/// <summary>
		/// Builds the sheets one at a time, in the order the lines are written. For each sheet it
		/// looks up the key in items and gives the value found to
		/// Core.Utils.Singleton&lt;Manager&gt;.Instance.readFromFile. It then passes what comes
		/// back to the Sheet constructor and stores the new object in its field. items is used only
		/// for lookups, and all reading goes through the singleton. If a lookup, a read or a Sheet
		/// constructor throws, the exception leaves this constructor, the sheets after that line
		/// are never read, and no Data object is produced.
		/// </summary>
		public Data( Manager.ItemMap items )
		{
			// Worked example of the pattern every line follows: items["AccountLv"] gives the
			// entry, readFromFile reads it, and the result becomes a new Sheet.AccountLv stored in
			// m_AccountLv. Each line uses only its own key. A key that does not match a name in
			// items affects that one line, but because the lines run in order, a failure there
			// also stops every sheet below it.
			m_AccountLv = new Sheet.AccountLv( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["AccountLv"] ) );
			m_Achievement = new Sheet.Achievement( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Achievement"] ) );
			m_Active = new Sheet.Active( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Active"] ) );
			m_Ani = new Sheet.Ani( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Ani"] ) );
			m_Arms = new Sheet.Arms( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Arms"] ) );
			m_ArmsBox = new Sheet.ArmsBox( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["ArmsBox"] ) );
			m_ArmsBox2 = new Sheet.ArmsBox2( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["ArmsBox2"] ) );
			m_ArmsBoxDesc = new Sheet.ArmsBoxDesc( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["ArmsBoxDesc"] ) );
			m_ArmsLvUp = new Sheet.ArmsLvUp( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["ArmsLvUp"] ) );
			m_ArmsPassive = new Sheet.ArmsPassive( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["ArmsPassive"] ) );
			m_ArmsShop = new Sheet.ArmsShop( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["ArmsShop"] ) );
			m_ArmsTranscendence = new Sheet.ArmsTranscendence( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["ArmsTranscendence"] ) );
			m_Billing = new Sheet.Billing( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Billing"] ) );
			m_Buff = new Sheet.Buff( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Buff"] ) );
			m_CandyReward = new Sheet.CandyReward( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["CandyReward"] ) );
			// The key is passed exactly as written, underscores included, and matches the type
			// name Candy_Sum_Reward.
			m_Candy_Sum_Reward = new Sheet.Candy_Sum_Reward( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Candy_Sum_Reward"] ) );
			m_Character = new Sheet.Character( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Character"] ) );
			// The key keeps the all-capitals form of the type name CONST. It is passed unchanged,
			// like every other key.
			m_CONST = new Sheet.CONST( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["CONST"] ) );
			m_ContentPrice = new Sheet.ContentPrice( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["ContentPrice"] ) );
			m_Dialogue = new Sheet.Dialogue( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Dialogue"] ) );
			m_DungeonData = new Sheet.DungeonData( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["DungeonData"] ) );
			m_DungeonLevelData = new Sheet.DungeonLevelData( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["DungeonLevelData"] ) );
			m_Effects = new Sheet.Effects( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Effects"] ) );
			m_FacebookShare = new Sheet.FacebookShare( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["FacebookShare"] ) );
			m_Goldenbell = new Sheet.Goldenbell( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Goldenbell"] ) );
			m_GoogleAchv = new Sheet.GoogleAchv( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["GoogleAchv"] ) );
			m_GuildCandy = new Sheet.GuildCandy( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["GuildCandy"] ) );
			m_GuildCandyReward = new Sheet.GuildCandyReward( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["GuildCandyReward"] ) );
			m_GuildIcon = new Sheet.GuildIcon( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["GuildIcon"] ) );
			m_Helper = new Sheet.Helper( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Helper"] ) );
			m_HotDeal = new Sheet.HotDeal( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["HotDeal"] ) );
			m_IAP = new Sheet.IAP( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["IAP"] ) );
			m_Language = new Sheet.Language( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Language"] ) );
			m_LevelDesign = new Sheet.LevelDesign( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["LevelDesign"] ) );
			m_MimicBoxAni = new Sheet.MimicBoxAni( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["MimicBoxAni"] ) );
			m_MimicEvent = new Sheet.MimicEvent( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["MimicEvent"] ) );
			m_Monster = new Sheet.Monster( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Monster"] ) );
			m_Passive = new Sheet.Passive( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Passive"] ) );
			m_Projectile = new Sheet.Projectile( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Projectile"] ) );
			m_PvPReward = new Sheet.PvPReward( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["PvPReward"] ) );
			m_Quest = new Sheet.Quest( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Quest"] ) );
			m_QuestRef = new Sheet.QuestRef( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["QuestRef"] ) );
			m_RandDialogue = new Sheet.RandDialogue( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["RandDialogue"] ) );
			m_Reborn = new Sheet.Reborn( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Reborn"] ) );
			m_Shop = new Sheet.Shop( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Shop"] ) );
			m_SkillLvUp = new Sheet.SkillLvUp( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["SkillLvUp"] ) );
			m_Sound = new Sheet.Sound( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Sound"] ) );
			// Uses the key "Spwan", spelled the same as the field and the type. Renaming one of
			// these without the others breaks the match between them.
			m_Spwan = new Sheet.Spwan( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["Spwan"] ) );
			m_StageBG = new Sheet.StageBG( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["StageBG"] ) );
			m_StageData = new Sheet.StageData( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["StageData"] ) );
			m_StageHp = new Sheet.StageHp( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["StageHp"] ) );
			m_StageReward = new Sheet.StageReward( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["StageReward"] ) );
			// StageReward and StageReward2 are separate keys and separate sheets. Each is looked
			// up and read on its own line, so neither one is built from the other.
			m_StageReward2 = new Sheet.StageReward2( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["StageReward2"] ) );
			m_StillImage = new Sheet.StillImage( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["StillImage"] ) );
			// UIText is the last sheet read. A failure on any earlier line means this line never
			// runs.
			m_UIText = new Sheet.UIText( Core.Utils.Singleton<Manager>.Instance.readFromFile( items["UIText"] ) );
		}

		/// <summary>
		/// Each property only returns its stored field and does no loading, checking or caching of
		/// its own. Reading one many times always gives the value the constructor stored. None of
		/// the properties has a setter, so callers can read the sheets but cannot replace them.
		/// </summary>
		public Sheet.AccountLv pAccountLv
		{
			get { return m_AccountLv; }
		}
		public Sheet.Achievement pAchievement
		{
			get { return m_Achievement; }
		}
		public Sheet.Active pActive
		{
			get { return m_Active; }
		}
		public Sheet.Ani pAni
		{
			get { return m_Ani; }
		}
		public Sheet.Arms pArms
		{
			get { return m_Arms; }
		}
		public Sheet.ArmsBox pArmsBox
		{
			get { return m_ArmsBox; }
		}
		public Sheet.ArmsBox2 pArmsBox2
		{
			get { return m_ArmsBox2; }
		}
		public Sheet.ArmsBoxDesc pArmsBoxDesc
		{
			get { return m_ArmsBoxDesc; }
		}
		public Sheet.ArmsLvUp pArmsLvUp
		{
			get { return m_ArmsLvUp; }
		}
		public Sheet.ArmsPassive pArmsPassive
		{
			get { return m_ArmsPassive; }
		}
		public Sheet.ArmsShop pArmsShop
		{
			get { return m_ArmsShop; }
		}
		public Sheet.ArmsTranscendence pArmsTranscendence
		{
			get { return m_ArmsTranscendence; }
		}
		public Sheet.Billing pBilling
		{
			get { return m_Billing; }
		}
		public Sheet.Buff pBuff
		{
			get { return m_Buff; }
		}
		public Sheet.CandyReward pCandyReward
		{
			get { return m_CandyReward; }
		}
		public Sheet.Candy_Sum_Reward pCandy_Sum_Reward
		{
			get { return m_Candy_Sum_Reward; }
		}
		public Sheet.Character pCharacter
		{
			get { return m_Character; }
		}
		/// <summary>
		/// pCONST follows the same rule as the others: no setter, and a readonly field behind it.
		/// It therefore always returns what the constructor built from the "CONST" entry.
		/// </summary>
		public Sheet.CONST pCONST
		{
			get { return m_CONST; }
		}
		public Sheet.ContentPrice pContentPrice
		{
			get { return m_ContentPrice; }
		}
		public Sheet.Dialogue pDialogue
		{
			get { return m_Dialogue; }
		}
		public Sheet.DungeonData pDungeonData
		{
			get { return m_DungeonData; }
		}
		public Sheet.DungeonLevelData pDungeonLevelData
		{
			get { return m_DungeonLevelData; }
		}
		public Sheet.Effects pEffects
		{
			get { return m_Effects; }
		}
		public Sheet.FacebookShare pFacebookShare
		{
			get { return m_FacebookShare; }
		}
		public Sheet.Goldenbell pGoldenbell
		{
			get { return m_Goldenbell; }
		}
		public Sheet.GoogleAchv pGoogleAchv
		{
			get { return m_GoogleAchv; }
		}
		public Sheet.GuildCandy pGuildCandy
		{
			get { return m_GuildCandy; }
		}
		public Sheet.GuildCandyReward pGuildCandyReward
		{
			get { return m_GuildCandyReward; }
		}
		public Sheet.GuildIcon pGuildIcon
		{
			get { return m_GuildIcon; }
		}
		public Sheet.Helper pHelper
		{
			get { return m_Helper; }
		}
		public Sheet.HotDeal pHotDeal
		{
			get { return m_HotDeal; }
		}
		/// <summary>
		/// pIAP and pBilling are two separate sheets. Each comes from its own key in items and is
		/// returned by its own property.
		/// </summary>
		public Sheet.IAP pIAP
		{
			get { return m_IAP; }
		}
		public Sheet.Language pLanguage
		{
			get { return m_Language; }
		}
		public Sheet.LevelDesign pLevelDesign
		{
			get { return m_LevelDesign; }
		}
		public Sheet.MimicBoxAni pMimicBoxAni
		{
			get { return m_MimicBoxAni; }
		}
		public Sheet.MimicEvent pMimicEvent
		{
			get { return m_MimicEvent; }
		}
		public Sheet.Monster pMonster
		{
			get { return m_Monster; }
		}
		public Sheet.Passive pPassive
		{
			get { return m_Passive; }
		}
		public Sheet.Projectile pProjectile
		{
			get { return m_Projectile; }
		}
		public Sheet.PvPReward pPvPReward
		{
			get { return m_PvPReward; }
		}
		public Sheet.Quest pQuest
		{
			get { return m_Quest; }
		}
		public Sheet.QuestRef pQuestRef
		{
			get { return m_QuestRef; }
		}
		public Sheet.RandDialogue pRandDialogue
		{
			get { return m_RandDialogue; }
		}
		public Sheet.Reborn pReborn
		{
			get { return m_Reborn; }
		}
		public Sheet.Shop pShop
		{
			get { return m_Shop; }
		}
		public Sheet.SkillLvUp pSkillLvUp
		{
			get { return m_SkillLvUp; }
		}
		public Sheet.Sound pSound
		{
			get { return m_Sound; }
		}
		/// <summary>
		/// The property name keeps the Spwan spelling of the type, so callers must use pSpwan.
		/// </summary>
		public Sheet.Spwan pSpwan
		{
			get { return m_Spwan; }
		}
		public Sheet.StageBG pStageBG
		{
			get { return m_StageBG; }
		}
		public Sheet.StageData pStageData
		{
			get { return m_StageData; }
		}
		public Sheet.StageHp pStageHp
		{
			get { return m_StageHp; }
		}
		public Sheet.StageReward pStageReward
		{
			get { return m_StageReward; }
		}
		public Sheet.StageReward2 pStageReward2
		{
			get { return m_StageReward2; }
		}
		public Sheet.StillImage pStillImage
		{
			get { return m_StillImage; }
		}
		/// <summary>
		/// pUIText closes the list. Every field declared above has a property with the same name,
		/// with p in place of the m_ prefix.
		/// </summary>
		public Sheet.UIText pUIText
		{
			get { return m_UIText; }
		}
	}
}
