using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class DispelList : List<CDispel>
	{
	}

	public class Dispel : Dictionary<int, DispelList>
	{
		/// <summary>
		/// Lists the dispel rows of each dispel group (the group a skill names) in table order.
		/// </summary>
		public Dispel(TBL.Reader data)
		{
			foreach (var item in data.Dispel) {
				if (!this.ContainsKey (item.Value.DispelGroup)) {
					this [item.Value.DispelGroup] = new DispelList ();
				}
				this [item.Value.DispelGroup].Add (item.Value);
			}
		}
	}
}
