using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class Active : Dictionary<int, List<CActive>>
	{
		/// <summary>
		/// Lists every active skill of a character (CharIdx) in table order.
		/// </summary>
		public Active(TBL.Reader data)
		{
			foreach (var item in data.Active) {
				if (!this.ContainsKey (item.Value.CharIdx)) {
					this [item.Value.CharIdx] = new List<CActive> ();
				}
				this [item.Value.CharIdx].Add (item.Value);
			}
		}
	}
}
