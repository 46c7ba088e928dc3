/*
 * Donates a count of one arm via _guild_arm_donation. The reply returns the donation, remaining,
 * date and stone values.
 */
namespace App.Net
{
	public class GuildArmDonation
	{
		public class Req : ReqBase
		{
			public int armIdx;
			public int count;

			public Req()
			{
				api = "_guild_arm_donation";
			}
		}
		
		public class Ack : AckBase
		{
			public int donation;
			public int remain;
			public long date;
			public Asset stone;

		}
	}
}
