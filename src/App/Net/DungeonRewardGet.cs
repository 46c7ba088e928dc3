/*
 * Claims rewards for one dungeon through _dungeon_reward_get. The reply returns the dungeon and
 * its continue rewards.
 */
using UnityEngine;

namespace App.Net
{
	public class DungeonRewardGet
	{
		public class Req : ReqBase
		{
			public int idx;
			public Req()
			{
				api = "_dungeon_reward_get";
			}
		}
		
		public class Ack : AckBase
		{
			public Dungeon dungeon;
			public Dungeon.ContinueReward rewards;
		}
	}
}
