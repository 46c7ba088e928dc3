/*
 * Fetches guild gold via _guild_gold_get. The reply holds it as a long.
 */
namespace App.Net
{
	public class GuildGoldGet
	{
		public class Req : ReqBase
		{
			public Req()
			{
				api = "_guild_gold_get";
			}
		}
		
		public class Ack : AckBase
		{
			public long golds;
		}
	}
}
