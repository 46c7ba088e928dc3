/*
 * Sets a member's grade by uuid through _guild_mem_edit. The reply is empty.
 */
namespace App.Net
{
	public class GuildMemEdit
	{
		public class Req : ReqBase
		{
			public int grade;
			public string uuid;

			public Req()
			{
				api = "_guild_mem_edit";
			}
		}

		public class Ack : AckBase
		{

		}
	}
}
