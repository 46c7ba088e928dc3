using App.Enum;

namespace App.Game
{
	/// <summary>
	/// Buff codes the planet stages read, the StatType numbers of the Buff table.
	/// </summary>
	public enum ApplyBuf
	{
		HIT = STATS.HIT,
		DODGE = STATS.DOD,
		SPEED = STATS.ATTDELAY,
	}
}
