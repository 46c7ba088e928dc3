/*
 * Buys a guild shop item by index. The reply gives a gold asset and a day limit.
 */
namespace App.Net
{
	public class GuildShopBuy
	{
		public class Req : ReqBase
		{
			public int idx;
			public Req()
			{
				api = "_guild_shop_buy";
			}
		}
		
		public class Ack : AckBase
		{
			public Asset golds;
			public int dayLimit;
		}
	}
}
