/*
 * Sends an index and a value to _guild_vote. The reply is empty.
 */
namespace App.Net
{
	public class GuildVote
	{
		public class Req : ReqBase
		{
			public int idx;
			public int value;
			public Req()
			{
				api = "_guild_vote";
			}
		}

		public class Ack : AckBase
		{
		}
	}
}
