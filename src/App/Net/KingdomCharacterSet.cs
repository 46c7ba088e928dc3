/*
 * Sends a list of Kingdom.Character to _kingdom_character_set. The reply is empty.
 */
using System.Collections.Generic;

namespace App.Net
{
	public class KingdomCharacterSet
	{
		public class Req : ReqBase
		{
			//파티 순서를 서버에 보낸다.
			public List<Kingdom.Character> characters;
			public Req()
			{
				api = "_kingdom_character_set";
			}
		}
		
		public class Ack : AckBase
		{}
	}
}
