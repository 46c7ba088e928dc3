/*
 * Resets the kingdom via _kingdom_reset, optionally by ads. The reply gives the next list and the
 * remaining assets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Net
{
	public class KingdomReset
	{
		public class Req : ReqBase
		{
			public bool useAds;
			public Req()
			{
				api = "_kingdom_reset";
			}
		}
		
		public class Ack : AckBase
		{
			public List<int> next;
			public Asset remain;
		}
	}
}
