/*
 * Groups attendance rows under a text key joined from reward group and day, e.g. group 3, day 7
 * gives "3_7"; GetList rebuilds that key and returns null, not an empty list, when nothing
 * matches.
 */
using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class AttendEventMap : Dictionary<string, List<CCapsuleAttend>>
	{
		public AttendEventMap(TBL.Reader data)
		{
			var enumer = data.CapsuleAttend.GetEnumerator ();
			while (enumer.MoveNext ()) {
				var item = enumer.Current.Value;
				var key = item.RewardGroup + "_" + item.RewardDay;
				if (!this.ContainsKey (key)) {
					this.Add (key, new List<CCapsuleAttend> ());
				}
				this [key].Add (item);
			}
		}

		public List<CCapsuleAttend> GetList(int group, int day)
		{
			var key = group + "_" + day;
			if (!this.ContainsKey (key)) {
				return null;
			} else {
				return this [key];
			}
		}
	}
}
