using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class ArmsPassiveList : List<CArmsPassive>
	{
	}

	public class ArmsPassive : Dictionary<int, ArmsPassiveList>
	{
		/// <summary>
		/// Lists the passives of each weapon (ArmIdx) in table order.
		/// </summary>
		public ArmsPassive(TBL.Reader data)
		{
			foreach (var item in data.ArmsPassive) {
				if (!this.ContainsKey (item.Value.ArmIdx)) {
					this [item.Value.ArmIdx] = new ArmsPassiveList ();
				}
				this [item.Value.ArmIdx].Add (item.Value);
			}
		}
	}
}
