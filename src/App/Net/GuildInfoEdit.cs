/*
 * Edits the guild emblem, notice, join type and minimum level via _guild_info_edit. The
 * constructor starts these at null and -1 rather than at the type defaults.
 */
namespace App.Net
{
	public class GuildInfoEdit
	{
		public class Req : ReqBase
		{
			public Guild.Emblem emblem;
			public string notice;
			public int joinType;
			public int minLv;
			
			public Req()
			{
				emblem = null;
				notice = null;
				joinType = -1;
				minLv = -1;

				api = "_guild_info_edit";
			}
		}

		public class Ack : AckBase
		{

		}
	}
}
