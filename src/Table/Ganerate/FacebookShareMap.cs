/*
 * Groups share rows into lists keyed by their Type value, so one type can hold several rows, kept
 * in the reader's enumeration order.
 */
using System;
using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class FacebookShareMap : Dictionary<int, List<CFacebookShare>>
	{
		public FacebookShareMap(TBL.Reader data)
		{
			var enumer = data.FacebookShare.GetEnumerator();
			while (enumer.MoveNext()) {
				var item = enumer.Current.Value;
				if (!this.ContainsKey (item.Type)) {
					this [item.Type] = new List<CFacebookShare> ();
				}
				this [item.Type].Add (item);
			}
			enumer.Dispose ();
		}
	}
}
