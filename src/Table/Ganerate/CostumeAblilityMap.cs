/*
 * Groups costume ability rows into lists keyed by CostumeID, so one costume can carry several
 * rows, kept in the reader's enumeration order.
 */
using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class CostumeAblilityMap : Dictionary<int, List<CCostume_Ability>>
	{
		public CostumeAblilityMap(TBL.Reader data)
		{
			var enumer = data.Costume_Ability.GetEnumerator();
			while (enumer.MoveNext()) {
				var item = enumer.Current.Value;
				if (!this.ContainsKey (item.CostumeID)) {
					this [item.CostumeID] = new List<CCostume_Ability> ();
				}
				this [item.CostumeID].Add (item);
			}
			enumer.Dispose ();
		}
	}
}
