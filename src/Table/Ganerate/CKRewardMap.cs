/*
 * Groups capsule-kingdom reward rows into lists keyed by RewardID, so one ID can hold several
 * rows, kept in the reader's enumeration order.
 */
using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class CKRewardMap : Dictionary<int, List<CCapsuleKingdomReward>>
	{
		public CKRewardMap(TBL.Reader data)
		{
			var enumer = data.CapsuleKingdomReward.GetEnumerator();
			while (enumer.MoveNext()) {
				var reward = enumer.Current.Value;
				if (!this.ContainsKey(reward.RewardID)) {
					this[reward.RewardID] = new List<CCapsuleKingdomReward> ();
				}

				this [reward.RewardID].Add (reward);
			}
		}
	}
}
