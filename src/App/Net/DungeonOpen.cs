/*
 * Opens a dungeon by index with a list of joins via _dungeon_open. The reply's goldTicket starts
 * as null.
 */
using System.Collections.Generic;

namespace App.Net
{
	public class DungeonOpen
	{
		public class Req : ReqBase
		{
			public int idx;
			public List<int> joins = new List<int>();
			
			public Req()
			{
				api = "_dungeon_open";
			}
		}
		
		public class Ack : AckBase
		{
			public Dungeon dungeon;
			public DungeonTicket ticket;
			public GoldDungeonTicket goldTicket = null;
        }
	}
}
