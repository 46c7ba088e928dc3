/*
 * Nests guild raid rows by RaidGrade, then RaidLevel; each grade and level pair must be unique,
 * since Dictionary.Add throws ArgumentException on a repeat.
 */
using TBL.Data;

namespace Table.Ganerate
{
	public class GuildRaidMap : System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, CGuild_Raid>>
	{
		public GuildRaidMap(TBL.Reader data)
		{
			var enumer = data.Guild_Raid.GetEnumerator ();

			while (enumer.MoveNext ()) {
				var item = enumer.Current.Value;
				if (!this.ContainsKey (item.RaidGrade)) {
					this [item.RaidGrade] = new System.Collections.Generic.Dictionary<int, CGuild_Raid> ();
				}
				this [item.RaidGrade].Add (item.RaidLevel, item);
			}

			enumer.Dispose ();
		}
	}
}
