using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class BuffList : List<CBuff>
	{
	}

	public class Buff : Dictionary<int, BuffList>
	{
		/// <summary>
		/// Lists the buffs of each buff set (Index, the id skills give in BuffPar(0)) in table order.
		/// </summary>
		public Buff(TBL.Reader data)
		{
			foreach (var item in data.Buff) {
				if (!this.ContainsKey (item.Value.Index)) {
					this [item.Value.Index] = new BuffList ();
				}
				this [item.Value.Index].Add (item.Value);
			}
		}
	}
}
