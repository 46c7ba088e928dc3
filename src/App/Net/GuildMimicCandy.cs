/*
 * Fetches candy and join maps, plus the guild season, via _guild_mimic_candy.
 */
namespace App.Net
{
	public class GuildMimicCandy
	{
		public class Req : ReqBase
		{
			public Req()
			{
				api = "_guild_mimic_candy";
			}
		}

		public class Ack : AckBase
		{
			public StringMap<int> candy;
			public StringMap<int> join;
			public Guild.Season season;
		}
	}
}
