/*
 * Pages guild chat via _guild_chat_list, sending a message id and a direction. The reply is a
 * ChatList of Item entries, each with a date, type, sender, text and argument list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Net
{
	public class GuildChatList
	{
		public class Req : ReqBase
		{
			public string mid;
			public int dir;

			public Req()
			{
				this.api = "_guild_chat_list";
			}
		}

		public class Item
		{
			public long date;
			public int type;
			public string mid;
			public string uuid;
			public string nick;
			public string msg;
			public List<string> argv;
		}

		public class ChatList : List<Item>  {}

		public class Ack : AckBase
		{
			public ChatList chats;
		}
	}
}
