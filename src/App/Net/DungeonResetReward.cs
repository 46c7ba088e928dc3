/*
 * Sends a dungeon index and a list of locks to _dungeon_reset_reward. The reply gives the
 * remaining assets and continue rewards.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Net
{
	public class DungeonResetReward
	{
		public class Req : ReqBase
		{
			public int idx;
			public List<int> locks = new List<int>();
			public Req()
			{
				api = "_dungeon_reset_reward";
			}
		}
		
		public class Ack : AckBase
		{
			public Asset remain;
			public Dungeon.ContinueReward rewards;
		}
	}
}
