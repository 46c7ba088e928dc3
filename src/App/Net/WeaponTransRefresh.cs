/*
 * Sends an empty request to _weapon_trans_refresh. The reply returns Transcendence data and the
 * remaining assets.
 */
namespace App.Net
{
	public class WeaponTransRefresh
	{
		public class Req : ReqBase
		{
			public Req()
			{
				api = "_weapon_trans_refresh";
			}
		}

		public class Ack : AckBase
		{
			public Transcendence trans;
			public Asset remain;
		}	
	}
}
