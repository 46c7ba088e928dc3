/*
 * Sends a title and a body through _guild_inbox_send. The reply is empty.
 */
namespace App.Net
{
	public class GuildInboxSend
	{
		public class Req : ReqBase
		{
			public string title;
			public string body;
			
			public Req()
			{
				api = "_guild_inbox_send";
			}
		}

		public class Ack : AckBase
		{

		}
	}
}
