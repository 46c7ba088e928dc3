/*
 * Fetches the Kingdom state through the _kingdom_get call.
 */
using static Global;

namespace App.Net
{
	public class KingdomGet
	{
		public class Req : ReqBase
		{
			public Req()
			{
				api = "_kingdom_get";
			}
		}
		
		public class Ack : AckBase
		{
			public Kingdom kingdom;
		}
	}
}
