namespace App
{
	/// <summary>
	/// Build constants: the store this build is for (App.Enum.MARKET), the application key sent at
	/// login, the version shown and sent as Version.Bundle.Build, and the store page.
	/// </summary>
	public static class Const
	{
		public const int Market = (int)App.Enum.MARKET.GOOGLE;
		public const string AppKey = "YOUR_APP_KEY";
		public const int Version = 1;
		public const int Bundle = 0;
		public const int Build = 0;
		public const string URL = "http://store.example";

		public enum WEAPON
		{
			// one reforge slot for each BaseValue1Reforged..BaseValue3Reforged column of ArmsPassive
			REFORGE_SLOT_COUNT = 3,
		}
	}
}
