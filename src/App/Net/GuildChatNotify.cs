/*
 * Reply-only shape carrying a guild id and a message id.
 */
using UnityEngine;

namespace App.Net
{
	public class GuildChatNotify
	{
		public class Ack : AckBase
		{
			public long gid;
			public string mid;
		}
	}
}
