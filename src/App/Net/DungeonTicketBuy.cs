/*
 * Buys a count of dungeon tickets via _dungeon_buy_ticket. The reply returns the ticket, the
 * remaining assets and the server time.
 */
namespace App.Net
{
	public class DungeonTicketBuy
	{
		public class Req : ReqBase
		{
			public int count;
			public Req()
			{
				api = "_dungeon_buy_ticket";
			}
		}
		
		public class Ack : AckBase
		{
			public DungeonTicket ticket;
			public Asset remain;
			public long serverTime;
		}
	}
}
