namespace Core
{
	/// <summary>
	/// Stat codes of Core's own, beyond the game's STATS (App.Enum).
	/// </summary>
	public class StatManager
	{
		public enum STAT
		{
			/// <summary>
			/// Dash cooldown: additive buffs shorten it.
			/// </summary>
			DASH_COOLTIME = 100,
		}
	}
}
