/*
 * Reports a dungeon result via _dungeon_clear with the game key, clear and perfect flags, and rage
 * data. nowLv is protected, so it is set through SetNowLv and read through NowLv.
 */
namespace App.Net
{
	public class DungeonClear
	{
		public class Req : ReqBase
		{
			public string gameKey;
			public int idx;
			public int clear;
			public int bPerfect;
			public DungeonRage rage = new DungeonRage();
			public int next;
			protected int nowLv;

			public Req()
			{
				api = "_dungeon_clear";
			}
			
			public int NowLv { get { return nowLv; }}
			
			public void SetNowLv(int lv) { nowLv = lv; }
		}
		
		public class Ack : AckBase
		{
			public Dungeon item;
			public int boxID;
			public int arm;
			public int count;
		}
	}
}
