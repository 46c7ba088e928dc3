/*
 * Buys a count of PvP tickets. The reply returns the ticket, the remaining assets and the server
 * time.
 */
namespace App.Net
{
	public class PvPTicketBuy
	{
		public class Req : ReqBase
		{
			public int count;
			public Req()
			{
				api = "_pvp_buy_ticket";
			}
		}
		
		public class Ack : AckBase
		{
			public PvPTicket ticket;
			public Asset remain;
			public long serverTime;
		}
	}
}
