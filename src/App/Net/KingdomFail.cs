/*
 * Reports a kingdom failure with the party list through _kingdom_fail. The reply is empty.
 */
using System.Collections.Generic;

namespace App.Net
{
	public class KingdomFail
	{
		public class Req : ReqBase
		{
			//파티 순서를 서버에 보낸다.
			public List<Kingdom.Character> characters;
			public Req()
			{
				api = "_kingdom_fail";
			}
		}
		
		public class Ack : AckBase
		{
			
		}
	}
}
