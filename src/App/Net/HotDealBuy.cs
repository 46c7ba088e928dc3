/*
 * Buys the hot-deal weapon via _hot_deal_buy. The reply returns the remaining assets, the weapon
 * and the updated hot deal.
 */
using UnityEngine;

namespace App.Net
{
	public class HotDealBuy
	{
		public class Req : ReqBase
		{
			public int weapon;
			
			public Req()
			{
				api = "_hot_deal_buy";
			}
		}
		
		public class Ack : AckBase
		{
			public Asset remain;
			public WeaponItem weapon;
			public HotDeal hotDeal;
		}
	}
}
