using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class ArmsLvUp : Dictionary<int, Dictionary<int, CArmsLvUp>>
	{
		/// <summary>
		/// Keys by Grade, then ReforgeCount; a repeated pair keeps the last row.
		/// </summary>
		public ArmsLvUp(TBL.Reader data)
		{
			foreach (var item in data.ArmsLvUp) {
				if (!this.ContainsKey (item.Value.Grade)) {
					this [item.Value.Grade] = new Dictionary<int, CArmsLvUp> ();
				}
				this [item.Value.Grade] [item.Value.ReforgeCount] = item.Value;
			}
		}
	}
}
