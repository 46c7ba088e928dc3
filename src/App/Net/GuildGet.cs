using System;
using static Global;
using UnityEngine;
using Random = UnityEngine.Random;

namespace App.Net
{
	/// <summary>
	/// Fetches the guild.
	/// </summary>
	public class GuildGet
	{
		public class Req : ReqBase
		{
			public long version;

			/// <summary>
			/// Version defaults to 0.
			/// </summary>
			public Req(long version = 0)
			{
				this.api = "_guild_get";
				this.version = version;
			}
		}

		public class Ack : AckBase
		{
			public Guild guild;
			// 유저의 고유 번호
			public string uuid;
			// 데이터 버전 정보.
			public long version;
			// 보상을 받을 수 있는지.
			public int bReward = 0;

			/// <summary>
			/// Both default to 0 if the reply omits them.
			/// </summary>
			public long mimicGid = 0;

			public long impeach = 0;
		}
	}
}
