/*
 * Ends a PvP game via _pvp_game_end with the game key, a timeout, and player and opponent maps.
 * Through the using alias these are StringMap<string>, and the constructor creates them empty. The
 * reply carries the result, points, PvP state, diamonds, box, buff and ranking.
 */
using StringMap = App.Net.StringMap<string>;

namespace App.Net
{
	public class PvPGameEnd
	{
		public class Req : ReqBase
		{
			public string gameKey;
			public StringMap player;
			public StringMap opponent;
			public int timeout;
			public Req()
			{
				api = "_pvp_game_end";
				this.player = new StringMap();
				this.opponent = new StringMap();
			}
		}
		
		public class Ack : AckBase
		{
			public int pvpResult;
			public int point;
			public PvP pvp;
			public Asset diamond;
			public int boxID;
			public Shop buff;

			public int ranking;
		}
	}
}
