/*
 * Fetches one guild by gid through _guild_summary and returns the Guild object.
 */
namespace App.Net
{
	public class GuildSummary
	{
		public class Req : ReqBase
		{
			public long gid;

			public Req(long gid)
			{
				this.gid = gid;
				this.api = "_guild_summary";
			}
		}
		
		public class Ack : AckBase
		{
			public Guild guild;
		}
	}
}
