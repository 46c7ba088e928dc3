namespace App.Game
{
	/// <summary>
	/// Values of the analytics event parameters the game sends.
	/// </summary>
	public class FirebaseData
	{
		public class PARAMETER
		{
			/// <summary>
			/// How a rebirth was started (the benefit type 1 parameter).
			/// </summary>
			public enum TYPE_1_BENEFIT_REBIRTH
			{
				value_autorebirth = 1,
			}
		}
	}
}
