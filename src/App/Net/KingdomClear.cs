/*
 * Reports a kingdom clear with the game key and party via _kingdom_clear. The reply gives the
 * Kingdom plus base and random reward lists.
 */
using System.Collections.Generic;

namespace App.Net
{
	public class KingdomClear
	{
		public class Req : ReqBase
		{
			public string gameKey;
			//파티 순서를 서버에 보낸다.
			public List<Kingdom.Character> characters;
			public Req()
			{
				api = "_kingdom_clear";
			}
		}
		
		public class Ack : AckBase
		{
			public Kingdom kingdom;
			public RewardList baseList;
			public RewardList randList;
		}
	}
}
