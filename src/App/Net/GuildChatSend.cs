/*
 * Sends one chat message through _guild_chat_send. The reply returns a mid.
 */
using static Global;

namespace App.Net
{
	public class GuildChatSend
	{
		public class Req : ReqBase
		{
			public string msg;

			public Req(string msg)
			{
				this.msg = msg;
				this.api = "_guild_chat_send";
			}
		}

		public class Ack : AckBase
		{
			public string mid;
		}
	}
}
