using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class Achievement : Dictionary<int, CAchievement>
	{
		/// <summary>
		/// The achievements keyed by ID, in table order.
		/// </summary>
		public Achievement(TBL.Reader data)
		{
			foreach (var item in data.Achievement) {
				this [item.Value.ID] = item.Value;
			}
		}
	}
}
