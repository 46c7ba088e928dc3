using Core.BigInt;

namespace Table.Ganerate.Quest
{
	/// <summary>
	/// The quest prices of one level, as Table.Manager works them out and caches them.
	/// </summary>
	public class Item
	{
		public int lvl;
		public BigInteger lvlUpCost;
		public BigInteger questCost;
		public BigInteger questReward;
		public float coolTime;
	}
}
