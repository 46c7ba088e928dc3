/*
 * Fetches the current HotDeal through the _hot_deal_get call.
 */
using UnityEngine;

namespace App.Net
{
	public class HotDealGet
	{
		public class Req : ReqBase
		{
			public Req()
			{
				api = "_hot_deal_get";
			}
		}
		
		public class Ack : AckBase
		{
			public HotDeal hotDeal;
		}
	}
}
