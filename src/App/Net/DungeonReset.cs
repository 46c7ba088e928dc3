/*
 * Resets a dungeon via _dungeon_reset, optionally by ad. The reply returns the remaining assets,
 * the dungeon state and an action limit count.
 */
using StringMap = App.Net.StringMap<string>;

namespace App.Net
{
	public class DungeonReset
	{
		public class Req : ReqBase
		{
			public int idx;
			public bool useAd;
			
			public Req()
			{
				api = "_dungeon_reset";
			}
		}
		
		public class Ack : AckBase
		{
			public Asset remain;
			public Dungeon dungeon;
			public ActionLimitCount limitCount;
		}
	}
}
