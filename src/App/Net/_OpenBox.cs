/*
 * Two box-opening calls. OpenBox sends a box id and a count to _open_box and gets a count and
 * reward list back. OpenAdFreeBox sends an ad shop index and gets a date string and rewards.
 */
using UnityEngine;

namespace App.Net
{
	public class OpenBox
	{
		public class Req : ReqBase
		{
			public int boxID;
			public int count;
			
			public Req(int idx, int count)
			{
				this.api = "_open_box";
				// The constructor's idx parameter is stored as boxID.
				this.boxID = idx;
				this.count = count;
			}
		}

		public class Ack : AckBase
		{
			public int count;
			public RewardList rewardList;
		}
	}

	public class OpenAdFreeBox
	{
		public class Req : ReqBase
		{
			public int adShopIdx;

			public Req(int idx)
			{
				this.api = "_open_ad_free_box";
				this.adShopIdx = idx;
			}
		}
		
		public class Ack : AckBase
		{
			public string nowDate;
			public RewardList rewardList;
		}
	}
}
