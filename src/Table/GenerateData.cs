/*
 * Turns one table reader into the program's derived lookup structures and holds them. The
 * constructor builds every one eagerly, in a fixed order, from the same reader, and read-only
 * properties hand out the instances. Two builders reach beyond the reader: the GameSpeed builder
 * gets this object and writes GoodSleepLifeTime, and the ArmsBoxDesc indexer reads the
 * account-level map through the Manager singleton on each access.
 */
namespace Table
{
	public class GenerateData{

		/// <summary>
		/// Only a constructor here or in a subclass can assign these; the getters return the same
		/// references, so a caller changing one of the Dictionary-based maps changes it for every
		/// other caller.
		/// </summary>
		protected readonly Ganerate.Active m_Active;
		protected readonly Ganerate.Passive m_Passive;
		protected readonly Ganerate.Effect m_Effect;
		protected readonly Ganerate.Sound m_Sound;
		protected readonly Ganerate.ArmsPassive m_ArmsPassive;
		protected readonly Ganerate.ArmBox m_ArmBox;
		protected readonly Ganerate.Arms m_Arms;
		protected readonly Ganerate.ArmsLvUp m_ArmsLvUp;
		protected readonly Ganerate.StageReward m_StageReward;
		protected readonly Ganerate.PlanetStageReward m_PlanetStageReward;
		/// <summary>
		/// Not readonly, unlike its neighbours; it starts as an instance built without table data,
		/// and ArmBox receives it.
		/// </summary>
		protected Ganerate.InstOpenBox m_InstOpenBox;
		protected readonly Ganerate.Dialogue m_Dialogue;
		protected readonly Ganerate.RandDialogue m_RandDialogue;
		protected readonly Ganerate.StillImage m_StillImage;
		protected readonly Ganerate.Achievement m_Achievement;
		protected readonly Ganerate.Buff m_Buff;
		protected readonly Ganerate.Dispel m_Dispel;
		protected readonly Ganerate.GameSpeed m_GameSpeed;
		protected readonly Ganerate.Dungeon m_Dungeon;
		protected readonly Ganerate.CharType m_CharType;
        protected readonly Ganerate.IapMap m_Iap;
        protected readonly Ganerate.Billing m_Billing;
        protected readonly Ganerate.PeriodIap m_PeriodIap;
        protected readonly Ganerate.BillingSeriesMap m_BillingSeries;
		protected readonly Ganerate.AccountLvMap m_AccountLv;
		protected readonly Ganerate.ArmsBoxDesc m_ArmsBoxDesc;
		protected readonly Ganerate.StageRewardDesc m_StageRewardDesc;
		protected readonly Ganerate.AdjustIapMap m_AdjustIap;
		protected readonly Ganerate.AccountIconMap m_AccountIcon;
		protected readonly Ganerate.FacebookShareMap m_FacebookShare;
		protected readonly Ganerate.CostumeAblilityMap m_CostumeAblility;
		protected readonly Ganerate.Standby m_Standby;
		protected readonly Ganerate.GuildRaidMap m_GuildRaid;
		protected readonly Ganerate.CKRewardMap m_CKReward;
		protected readonly Ganerate.AttendEventMap m_AttendEvent;
		protected readonly Ganerate.HelpPages m_HelpPages;
		protected readonly Ganerate.QuestTableReference m_QuestTableReference;
		protected readonly Ganerate.MineLevelData m_MineLevelData;
		protected readonly Ganerate.AlphabetEventMap m_AlphabetEvent;

		public GenerateData (TBL.Reader data)
		{
			m_Active = new Ganerate.Active (data);
			m_Passive = new Ganerate.Passive (data);
			m_Effect = new Ganerate.Effect (data);
			m_Sound = new Ganerate.Sound (data);
			m_ArmsPassive = new Ganerate.ArmsPassive (data);
			// Must come before the ArmBox line, which passes this field; placed after it, ArmBox
			// would receive null.
			m_InstOpenBox = new Ganerate.InstOpenBox ();
			m_ArmBox = new Ganerate.ArmBox (data, m_InstOpenBox);
			m_Arms = new Ganerate.Arms (data);
			m_ArmsLvUp = new Ganerate.ArmsLvUp (data);
			m_StageReward = new Ganerate.StageReward (data);
			m_PlanetStageReward = new Ganerate.PlanetStageReward (data);
			m_Dialogue = new Ganerate.Dialogue (data);
			m_RandDialogue = new Ganerate.RandDialogue (data);
			m_StillImage = new Ganerate.StillImage (data);
			m_Achievement = new Ganerate.Achievement (data);
			m_Buff = new Ganerate.Buff (data);
			m_Dispel = new Ganerate.Dispel (data);
			// Passing this hands the half-built object to the shop scan; fields assigned after
			// this line, such as m_AccountLv, are still null during that call. The scan also reads
			// Game_Speed constants from the Manager singleton's Reader, not from data, so that
			// reader must already be set up.
			m_GameSpeed = new Ganerate.GameSpeed (data, this);
			m_Dungeon = new Ganerate.Dungeon (data);
			m_CharType = new Ganerate.CharType (data);
			m_Iap = new Ganerate.IapMap (data);
			m_PeriodIap = new Ganerate.PeriodIap (data);
			m_Billing = new Ganerate.Billing (data);
			m_BillingSeries = new Ganerate.BillingSeriesMap (data);
			// Built before ArmsBoxDesc, though the description constructor uses only the indexer's
			// setter, and the getter reaches this map through the Manager singleton at read time.
			m_AccountLv = new Ganerate.AccountLvMap (data);
			m_ArmsBoxDesc = new Ganerate.ArmsBoxDesc (data);
			m_StageRewardDesc = new Ganerate.StageRewardDesc (data);
			// App.Const.Market is read once here, so only the adjust column for that market is
			// stored.
			m_AdjustIap = new Ganerate.AdjustIapMap (data);
			// This and the account-level map both read data.AccountLv and skip rows with Use 0,
			// but group them in 16-row blocks rather than by level.
			m_AccountIcon = new Ganerate.AccountIconMap (data);
			m_FacebookShare = new Ganerate.FacebookShareMap (data);
			m_CostumeAblility = new Ganerate.CostumeAblilityMap (data);
			m_Standby = new Ganerate.Standby (data);
			m_GuildRaid = new Ganerate.GuildRaidMap (data);
			m_CKReward = new Ganerate.CKRewardMap (data);
			m_AttendEvent = new Ganerate.AttendEventMap (data);
			m_HelpPages = new Ganerate.HelpPages (data);
			m_QuestTableReference = new Ganerate.QuestTableReference (data);
			m_MineLevelData = new Ganerate.MineLevelData (data);
			m_AlphabetEvent = new Ganerate.AlphabetEventMap (data);
		}

		public Ganerate.Active Active
		{
			get	{ return m_Active; }
		}

		public Ganerate.Passive Passive
		{
			get	{ return m_Passive; }
		}

		public Ganerate.Effect Effect
		{
			get	{ return m_Effect; }
		}

		public Ganerate.Sound Sound
		{
			get	{ return m_Sound; }
		}

		public Ganerate.ArmsPassive ArmsPassive
		{
			get	{ return m_ArmsPassive; }
		}

		public Ganerate.ArmBox ArmBox
		{
			get	{ return m_ArmBox; }
		}

		public Ganerate.Arms Arms
		{
			get	{ return m_Arms; }
		}

		public Ganerate.ArmsLvUp ArmsLvUp
		{
			get	{ return m_ArmsLvUp; }
		}

		public Ganerate.StageReward StageReward
		{
			get	{ return m_StageReward; }
		}

		public Ganerate.PlanetStageReward PlanetStageReward
		{
			get	{ return m_PlanetStageReward; }
		}

		public Ganerate.InstOpenBox InstOpenBox
		{
			get	{ return m_InstOpenBox; }
		}

		public Ganerate.Dialogue Dialogue
		{
			get	{ return m_Dialogue; }
		}

		public Ganerate.RandDialogue RandDialogue
		{
			get	{ return m_RandDialogue; }
		}

		public Ganerate.StillImage StillImage
		{
			get	{ return m_StillImage; }
		}

		public Ganerate.Achievement Achievement
		{
			get	{ return m_Achievement; }
		}

		public Ganerate.Buff Buff
		{
			get	{ return m_Buff; }
		}

		public Ganerate.Dispel Dispel
		{
			get	{ return m_Dispel; }
		}

		public Ganerate.GameSpeed GameSpeed
		{
			get	{ return m_GameSpeed; }
		}

		public Ganerate.Dungeon Dungeon
		{
			get	{ return m_Dungeon; }
		}

		public Ganerate.CharType CharType
		{
			get	{ return m_CharType; }
		}

        public Ganerate.IapMap Iaps
        {
            get { return m_Iap; }
        }

        public Ganerate.PeriodIap PeriodIap
        {
            get { return m_PeriodIap; }
        }

        public Ganerate.Billing Billing
        {
            get { return m_Billing; }
        }

        public Ganerate.BillingSeriesMap BillingSeries
        {
            get { return m_BillingSeries; }
        }
		
		/// <summary>
		/// Its level getters read Global.Data.User.PartyLv on each access, so their results follow
		/// the player's current party level.
		/// </summary>
		public Ganerate.AccountLvMap AccountLv
		{
			get { return m_AccountLv; }
		}

		/// <summary>
		/// Indexing through an ArmsBoxDesc reference uses its hiding indexer and yields one row for
		/// the current ArmBoxLv; through a Dictionary-typed reference it reaches the base indexer
		/// and yields the whole per-level map.
		/// </summary>
		public Ganerate.ArmsBoxDesc ArmsBoxDesc
		{
			get { return m_ArmsBoxDesc; }
		}

		/// <summary>
		/// Holds only stages hit by some row's step, so lookups of other stages miss.
		/// </summary>
		public Ganerate.StageRewardDesc StageRewardDesc
		{
			get { return m_StageRewardDesc; }
		}

		public Ganerate.AdjustIapMap AdjustIap
		{
			get { return m_AdjustIap; }
		}

		public Ganerate.AccountIconMap AccountIcon
		{
			get { return m_AccountIcon; }
		}

		public Ganerate.FacebookShareMap FacebookShare
		{
			get { return m_FacebookShare; }
		}

		public Ganerate.CostumeAblilityMap CostumeAblility
		{
			get { return m_CostumeAblility; }
		}

		public Ganerate.Standby Standby
		{
			get { return m_Standby; }
		}

		public Ganerate.GuildRaidMap GuildRaid
		{
			get { return m_GuildRaid; }
		}

		public Ganerate.CKRewardMap CKReward
		{
			get { return m_CKReward; }
		}

		/// <summary>
		/// Set during construction from the good-night shop row's Lifetime, the last such row
		/// winning; it stays 0 when the shop has none, and the public setter lets any caller change
		/// it later.
		/// </summary>
		public long GoodSleepLifeTime { get; set; }

		public Ganerate.AttendEventMap AttendEvent
		{
			get { return m_AttendEvent; }
		}

		public Ganerate.HelpPages HelpPages
		{
			get { return m_HelpPages; }
		}

        public Ganerate.QuestTableReference QuestTableReference
        {
            get { return m_QuestTableReference; }
        }

		public Ganerate.MineLevelData MineLevelData
		{
			get { return m_MineLevelData; }
		}

		public Ganerate.AlphabetEventMap AlphabetEvent
		{
			get { return m_AlphabetEvent; }
		}
    }
}
