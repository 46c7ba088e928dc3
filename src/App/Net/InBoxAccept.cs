/*
 * Accepts inbox mail via _inbox_accept. The gid constructor sends bEntire 0 with that gid, and the
 * parameterless one sends bEntire 1 with gid left at 0. Neither constructor sets group. The reply
 * lists rewards per entry, with gid as a string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Net
{
	public class InBoxAccept
	{
		public class Req : ReqBase
		{
			public long gid;
			public int bEntire;
			public int group;

			public Req(long gid)
			{
				this.api = "_inbox_accept";
				this.gid = gid;
				this.bEntire = 0;
			}

			public Req()
			{
				this.api = "_inbox_accept";
				this.bEntire = 1;
			}
		}
		
		public class Ack : AckBase
		{
			public List<InboxReward> rewardList;
		}

		public class InboxReward
		{
			public string gid;
			public RewardList items;
		}
	}
}
