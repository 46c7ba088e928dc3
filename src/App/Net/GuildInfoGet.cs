/*
 * Fetches guild info via _guild_info_get: grade, boss map, open date, open count and gold.
 */
namespace App.Net
{
	public class GuildInfoGet
	{
		public class Req : ReqBase
		{
			public Req()
			{
				api = "_guild_info_get";
			}
		}

		public class Ack : AckBase
		{
			public int grade;
			public StringMap<string> boss;
			public long openDate;
			public int openNum;

			public long golds;
			
		}
	}
}
