/*
 * Sends reset and ticketType ints to _weapon_trans_get. The reply returns Transcendence data and
 * the remaining assets.
 */
namespace App.Net
{
	public class WeaponTransGet
	{
		public class Req : ReqBase
		{
			public int reset;
			public int ticketType;

			public Req(int value, int useTicket)
			{
				api = "_weapon_trans_get";
				reset = value;
				ticketType = useTicket;
			}
		}

		public class Ack : AckBase
		{
			public Transcendence trans;
			public Asset remain;
		}	
	}
}
