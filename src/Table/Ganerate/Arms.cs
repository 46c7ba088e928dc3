using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class Arms : Dictionary<int, List<CArms>>
	{
		/// <summary>
		/// Lists the weapons of each grade in table order.
		/// </summary>
		public Arms(TBL.Reader data)
		{
			foreach (var item in data.Arms) {
				if (!this.ContainsKey (item.Value.Grade)) {
					this [item.Value.Grade] = new List<CArms> ();
				}
				this [item.Value.Grade].Add (item.Value);
			}
		}
	}
}
