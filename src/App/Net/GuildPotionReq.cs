/*
 * Empty request and reply for the _guild_potion_req call.
 */
namespace App.Net
{
	public class GuildPotionReq
	{
		public class Req : ReqBase
		{
			public Req()
			{
				api = "_guild_potion_req";
			}
		}

		public class Ack : AckBase
		{
			
		}
	}
}
