/*
 * Sends an index to _guild_mimic_joins and receives a count.
 */
namespace App.Net
{
	public class GuildMimicJoins
	{
		public class Req : ReqBase
		{
			public int idx;
			public Req()
			{
				api = "_guild_mimic_joins";
			}
		}

		public class Ack : AckBase
		{
			public int count;
		}
	}
}
