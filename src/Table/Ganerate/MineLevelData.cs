/*
 * Groups mine level rows into lists keyed by LevelID, so one level can hold several rows, kept in
 * the reader's enumeration order.
 */
using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class MineLevelData : Dictionary<int, List<CMineLevelData>>
	{
		public MineLevelData(TBL.Reader data)
		{
			foreach (var item in data.MineLevelData) {
				if (!this.ContainsKey (item.Value.LevelID)) {
					this [item.Value.LevelID] = new List<CMineLevelData> ();
				}
				this [item.Value.LevelID].Add (item.Value);
			}
		}
	}
}
