// Stand-in for NGUI (outside code): Localization, here only its KEY list of text codes. Written from the
// callers, which pass a KEY to the game's own text lookup (Util.UIText); each key is its own code.
public static class Localization
{
	public static class KEY
	{
		public const string UI_ETC_140 = "UI_ETC_140";
		public const string UI_ETC_306 = "UI_ETC_306";
		public const string UI_DefMod_068 = "UI_DefMod_068";
	}
}
