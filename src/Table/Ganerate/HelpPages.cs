/*
 * Groups help rows into lists keyed by GroupID, so one group can hold several pages, kept in the
 * reader's enumeration order.
 */
using System.Collections.Generic;

namespace Table.Ganerate
{
	public class HelpPages : Dictionary<int, List<TBL.Data.CHelp>>
	{
		public HelpPages(TBL.Reader data)
		{
			var enumer = data.Help.GetEnumerator();
			while (enumer.MoveNext()) {
				var page = enumer.Current.Value;
				if (!this.ContainsKey(page.GroupID)) {
					this.Add(page.GroupID, new List<TBL.Data.CHelp>());
				}

				this[page.GroupID].Add(page);
			}
		}
	}
}
