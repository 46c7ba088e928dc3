/*
 * Joins the guild with the given gid via _guild_join. The reply returns a grade.
 */
namespace App.Net
{
	public class GuildJoin
	{
		public class Req : ReqBase
		{
			public long gid;

			public Req(long gid)
			{
				this.gid = gid;
				this.api = "_guild_join";
			}
		}
		
		public class Ack : AckBase
		{
			public int grade;
		}
	}
}
