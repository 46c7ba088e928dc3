/*
 * Starts a kingdom run via _kingdom_begin with an index and a join list. The reply returns a game
 * key. joins has no initializer, so it is null until set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Net
{
    using App.Game;
    
	public class KingdomBegin
	{
		public class Req : ReqBase
		{
			public int idx;
			public List<int> joins;
			public Req()
			{
				api = "_kingdom_begin";
			}
		}
		
		public class Ack : AckBase
		{
			public string gameKey;
		}
	}
}
