using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class StageReward : Dictionary<int, List<CStageReward>>
	{
		/// <summary>
		/// Lists the reward rows of each stage in table order; GameMode picks among them by Reborn.
		/// </summary>
		public StageReward(TBL.Reader data)
		{
			foreach (var item in data.StageReward) {
				if (!this.ContainsKey (item.Value.Stage)) {
					this [item.Value.Stage] = new List<CStageReward> ();
				}
				this [item.Value.Stage].Add (item.Value);
			}
		}
	}
}
