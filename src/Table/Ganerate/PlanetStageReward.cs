using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class PlanetStageReward : Dictionary<int, List<CPlanetStageReward>>
	{
		/// <summary>
		/// Lists the reward rows of each planet stage in table order; GameMode picks among them by
		/// Reborn.
		/// </summary>
		public PlanetStageReward(TBL.Reader data)
		{
			foreach (var item in data.PlanetStageReward) {
				if (!this.ContainsKey (item.Value.Stage)) {
					this [item.Value.Stage] = new List<CPlanetStageReward> ();
				}
				this [item.Value.Stage].Add (item.Value);
			}
		}
	}
}
