/*
 * Claims a reward by index via _guild_mimic_reward. The reply returns gains, the remaining assets
 * and the best candy record.
 */
namespace App.Net
{
	public class GuildMimicReward
	{
		public class Req : ReqBase
		{
			public int idx;
			public Req()
			{
				api = "_guild_mimic_reward";
			}
		}

		public class Ack : AckBase
		{
			public StringMap<int> gains;
			public Asset remain;
			public int bestCandyRecord;
		}
	}
}
