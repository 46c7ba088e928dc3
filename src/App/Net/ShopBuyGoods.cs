/*
 * Buys goods by index with a gold string via _shop_buy_goods. The reply returns remaining and
 * gained assets and shop data.
 */
using UnityEngine;

namespace App.Net
{
	public class ShopBuyGoods
	{
		public class Req : ReqBase
		{
			public int idx;
			public string golds;
			
			public Req()
			{
				api = "_shop_buy_goods";
			}
		}
		
		public class Ack : AckBase
		{
			public Asset remain;
			public Asset gain;
			public ShopReward shop;
		}
	}
}
