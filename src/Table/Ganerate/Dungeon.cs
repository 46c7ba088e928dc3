using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class Dungeon : Dictionary<int, DungeonList>
	{
		/// <summary>
		/// The stage rows of each dungeon (DungeonID), in table order.
		/// </summary>
		public readonly Dictionary<int, DungeonLevels> Levels = new Dictionary<int, DungeonLevels>();

		/// <summary>
		/// Groups the dungeon rows by DungeonID and the stage rows likewise. A dungeon index is the
		/// ID of its first row (the Reader looks dungeons up by it), so Get starts from that row.
		/// </summary>
		public Dungeon(TBL.Reader data)
		{
			foreach (var item in data.DungeonData) {
				if (!this.ContainsKey (item.Value.DungeonID)) {
					this [item.Value.DungeonID] = new DungeonList ();
				}
				this [item.Value.DungeonID].Add (item.Value);
			}
			foreach (var item in data.DungeonLevelData) {
				if (!Levels.ContainsKey (item.Value.DungeonID)) {
					Levels [item.Value.DungeonID] = new DungeonLevels ();
				}
				Levels [item.Value.DungeonID].Add (item.Value);
			}
		}

		/// <summary>
		/// The row of dungeon idx that covers level lv: the last row whose first DungeonLv is at
		/// most lv, else the first row. An unknown dungeon gives default (ByteBuffer null).
		/// </summary>
		public CDungeonData Get(int idx, int lv)
		{
			if (!this.ContainsKey (idx)) {
				return default(CDungeonData);
			}
			var list = this [idx];
			var found = list [0];
			for (int i = 1; i < list.Count; i++) {
				if (list [i].DungeonLvLength > 0 && list [i].DungeonLv (0) <= lv) {
					found = list [i];
				}
			}
			return found;
		}
	}
}
