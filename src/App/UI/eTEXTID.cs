namespace App.UI
{
	/// <summary>
	/// Keys of the UIText table that the code names directly; each key is its own name.
	/// </summary>
	public static class eTEXTID
	{
		/// <summary>
		/// Each value must match its key in the UIText table exactly; only the value is looked up,
		/// so a constant may be renamed but its string may not. These are const, so code compiled
		/// separately keeps the old text until it is rebuilt.
		/// </summary>
		public const string ArmsBoxDesc_30002_Desc1_2 = "ArmsBoxDesc_30002_Desc1_2";
		public const string Change_Drug_Name = "Change_Drug_Name";
		public const string Fuel = "Fuel";
		public const string HolyStone_Name_01 = "HolyStone_Name_01";
		public const string MagicStone_Name = "MagicStone_Name";
		public const string Pet_Egg_Bronze = "Pet_Egg_Bronze";
		public const string Pet_Egg_Gold = "Pet_Egg_Gold";
		public const string Pet_Egg_Silver = "Pet_Egg_Silver";
		public const string Pet_Food = "Pet_Food";
		public const string UI_ADD_TRANS_TICKET_001 = "UI_ADD_TRANS_TICKET_001";
		public const string UI_APB_RANDOMALPHABET = "UI_APB_RANDOMALPHABET";
		public const string UI_Character_024 = "UI_Character_024";
		public const string UI_DefMod_050 = "UI_DefMod_050";
		public const string UI_DefMod_051 = "UI_DefMod_051";
		public const string UI_DefMod_052 = "UI_DefMod_052";
		public const string UI_DefMod_053 = "UI_DefMod_053";
		public const string UI_ETC_015 = "UI_ETC_015";
		public const string UI_ETC_043 = "UI_ETC_043";
		public const string UI_ETC_056 = "UI_ETC_056";
		public const string UI_ETC_057 = "UI_ETC_057";
		public const string UI_ETC_078 = "UI_ETC_078";
		public const string UI_ETC_086 = "UI_ETC_086";
		public const string UI_ETC_088 = "UI_ETC_088";
		public const string UI_ETC_121 = "UI_ETC_121";
		public const string UI_ETC_122 = "UI_ETC_122";
		public const string UI_ETC_123 = "UI_ETC_123";
		public const string UI_ETC_124 = "UI_ETC_124";
		public const string UI_ETC_148 = "UI_ETC_148";
		public const string UI_ETC_149 = "UI_ETC_149";
		public const string UI_ETC_150 = "UI_ETC_150";
		public const string UI_ETC_151 = "UI_ETC_151";
		public const string UI_ETC_181 = "UI_ETC_181";
		public const string UI_ETC_182 = "UI_ETC_182";
		public const string UI_ETC_222 = "UI_ETC_222";
		public const string UI_ETC_234 = "UI_ETC_234";
		public const string UI_ETC_236 = "UI_ETC_236";
		public const string UI_ETC_281 = "UI_ETC_281";
		/// <summary>
		/// Entries run in ordinal order, with uppercase before lowercase, which is why this key
		/// follows UI_ETC_281; keep that order when adding a key.
		/// </summary>
		public const string UI_Egg_Potion_Name = "UI_Egg_Potion_Name";
		public const string UI_Event_43 = "UI_Event_43";
		public const string UI_GOLDDUNGEON_KEY = "UI_GOLDDUNGEON_KEY";
		public const string UI_GUILD_018 = "UI_GUILD_018";
		public const string UI_GUILD_019 = "UI_GUILD_019";
		public const string UI_GUILD_020 = "UI_GUILD_020";
		public const string UI_GUILD_021 = "UI_GUILD_021";
		public const string UI_GUILD_PRESENT_016 = "UI_GUILD_PRESENT_016";
	}
}
