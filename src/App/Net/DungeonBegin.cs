/*
 * Starts a dungeon run via _dungeon_begin, sending the dungeon, stage, level, join list and
 * per-buff timers. The reply returns a game key and two reroll limits.
 */
using System.Collections.Generic;

namespace App.Net
{
	public class DungeonBegin
	{
		public class Req : ReqBase
		{
			public int idx;
			public int stageNo;
			public int level;
			public List<int> joins = new List<int>();
			public StringMap<BuffTime> buffs = new StringMap<BuffTime>();

			public Req()
			{
				api = "_dungeon_begin";
			}

			public void AddBuffTime(int idx, int ttl, int coolTime, float time)
			{
				BuffTime buff = new BuffTime();
				buff.ttl = ttl;
				buff.coolTime = coolTime;
				buff.time = time;

				// This is an indexer assignment, so a second call with the same idx replaces the
				// earlier timer instead of adding one.
				buffs[idx] = buff;
			}
			
			public class BuffTime
			{
				public float time;
				public int ttl;
				public int coolTime;
			} 
		}
		
		public class Ack : AckBase
		{
			public string gameKey;
			public ActionLimitCount limitAdReroll;
			public ActionLimitCount limitGoldReroll;
		}
	}
}
