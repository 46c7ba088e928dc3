/*
 * Empty request and reply for the _dungeon_in call.
 */
namespace App.Net
{
	public class DungeonIn
	{
		public class Req : ReqBase
		{
			public Req()
			{
				api = "_dungeon_in";
			}
		}
		
		public class Ack : AckBase
		{
		}
	}
}
