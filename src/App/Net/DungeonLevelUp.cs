/*
 * Extends DungeonOpen's request and reply with a continue count.
 */
namespace App.Net
{
	public class DungeonLevelUp
	{
		public class Req : DungeonOpen.Req
		{
			public int continueCnt;

			public Req()
			{
				// This runs after the DungeonOpen constructor, so this name overwrites
				// _dungeon_open.
				api = "_dungeon_level_up";
			}
		}
		
		public class Ack : DungeonOpen.Ack
		{
		}
	}
}
