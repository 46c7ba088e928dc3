/*
 * Claims the guild box through _guild_box_reward and receives a reward list.
 */
namespace App.Net
{
	public class GuildBoxReward
	{
		public class Req : ReqBase
		{
			public Req()
			{
				api = "_guild_box_reward";
			}
		}
		
		public class Ack : AckBase
		{
			public RewardList rewards;
		}
	}
}
