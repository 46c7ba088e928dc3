/*
 * Fetches the guild shop via _guild_shop_info. The reply is a list of Item entries.
 */
using System.Collections.Generic;

namespace App.Net
{
	public class GuildShopInfo
	{
		public class Req : ReqBase
		{
			public Req()
			{
				api = "_guild_shop_info";
			}
		}
		
		public class Ack : AckBase
		{
			public List<Item> shops;

			public class Item
			{
				// idx 번호
				public int idx;
				// 구매한 개수
				public int count;
			}
		}
	}
}
