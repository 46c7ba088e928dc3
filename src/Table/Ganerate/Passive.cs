using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class Passive : Dictionary<int, List<CPassive>>
	{
		/// <summary>
		/// Lists every passive skill of a character (CharIdx) in table order.
		/// </summary>
		public Passive(TBL.Reader data)
		{
			foreach (var item in data.Passive) {
				if (!this.ContainsKey (item.Value.CharIdx)) {
					this [item.Value.CharIdx] = new List<CPassive> ();
				}
				this [item.Value.CharIdx].Add (item.Value);
			}
		}
	}
}
