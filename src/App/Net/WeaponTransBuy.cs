/*
 * Buys a transcendence by index through _weapon_trans_buy. The reply gives trans data, the weapon
 * and the remaining assets.
 */
namespace App.Net
{
	public class WeaponTransBuy
	{
		public class Req : ReqBase
		{
			public int idx;

			public Req(int value)
			{
				api = "_weapon_trans_buy";
				idx = value;
			}
		}

		public class Ack : AckBase
		{
			public Transcendence trans;
			public WeaponItem weapon;
			public Asset remain;
		}	
	}
}
