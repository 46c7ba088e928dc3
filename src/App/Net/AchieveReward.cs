/*
 * Request and reply shapes for the _achieve_reward call: an index goes out, and rewards plus the
 * achievement come back.
 */
using UnityEngine;

namespace App.Net
{
	public class AchieveReward
	{
		public class Req : ReqBase
		{
			public int idx;
			
			public Req()
			{
				api = "_achieve_reward";
			}
		}
		
		public class Ack : AckBase
		{
			public RewardList rewards;
			public Achievement achieve;
		}
	}
}
