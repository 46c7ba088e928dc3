/*
 * Starts a PvP match via _pvp_game_start. The reply gives the game key, ttl, opponent account,
 * stats, ticket and ranking.
 */
using System;
using System.Text;

namespace App.Net
{
    using App.Game;

	public class PvPGameStart
	{
		public class Req : ReqBase
		{
            public string next;
			
			public Req(long uid)
			{
                // The uid's decimal text is UTF-8 encoded and then Base64 encoded, so uid 12345 is
                // sent as MTIzNDU=.
                next = Convert.ToBase64String(Encoding.UTF8.GetBytes(uid.ToString()));
				api = "_pvp_game_start";
			}
        }
		
		public class Ack : AckBase
		{
			public string gameKey;
			public long ttl;

            // 상대방 정보
            public Account account;
			public GameStats.Result stats;
			public PvPTicket ticket;
      		public int ranking;
		}
	}
}
