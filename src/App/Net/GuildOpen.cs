/*
 * Creates a guild via _guild_open with a name, join type, minimum level, emblem and notice. The
 * emblem starts as a new Guild.Emblem.
 */
namespace App.Net
{
	public class GuildOpen
	{
		public class Req : ReqBase
		{
			public string name;
			public	int joinType;
			public int minLv;
			public	Guild.Emblem emblem;
			public string notice;

			public Req()
			{
				emblem = new Guild.Emblem();
				api = "_guild_open";
			}
		}

		public class Ack : AckBase
		{
			public Asset remain;
		}
	}
}
