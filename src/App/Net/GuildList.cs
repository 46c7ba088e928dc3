using System.Collections.Generic;

namespace App.Net
{
	/// <summary>
	/// Pages through the guild list.
	/// </summary>
	public class GuildList
	{
		public class Req  : ReqBase
		{
			public int pageNo;
			/// <summary>
			/// Defaults to empty rather than null.
			/// </summary>
			public string name = string.Empty;

			public Req()
			{
				api = "_guild_list";
			}
		}

		/// <summary>
		/// A named subclass of List&lt;Item&gt;.
		/// </summary>
		public class ItemList : List<Item> {};

		public class Item
		{
			// 길드의 고유한 번호
			public long gid;
			// 이름
			public string name;
			// 심볼/마크
			public Guild.Emblem emblem;
			// 참가 유형
			public int  joinType;
			// 최소 레벨
			public int minLv;
			// 가입한 인원
			public int joinNum;
			// 친밀도
			public long points;

		}
		
		/// <summary>
		/// Holds one page of results.
		/// </summary>
		public class Ack : AckBase
		{
			public ItemList iList;
		}

	}
}
