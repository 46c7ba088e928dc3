/*
 * Empty request and reply for the _guild_out call.
 */
namespace App.Net
{
	public class GuildOut
	{
		public class Req : ReqBase
		{
			public Req()
			{
				api = "_guild_out";
			}
		}

		public class Ack : AckBase
		{
		}
	}
}
