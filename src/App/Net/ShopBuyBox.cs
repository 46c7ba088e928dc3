/*
 * Buys a shop box by index. The reply returns assets, the ShopBox and a reward list.
 */
using UnityEngine;

namespace App.Net
{
	public class ShopBuyBox
	{
		public class Req : ReqBase
		{
			public int idx;
			
			public Req()
			{
				api = "_shop_buy_box";
			}
		}
		
		public class Ack : AckBase
		{
			public Asset asset;
			public ShopBox shopBox;
			public RewardList rewardList;
		}
	}
}
