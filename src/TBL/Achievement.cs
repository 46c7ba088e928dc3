/*
 * Loads Achievement rows from a FlatBuffers buffer into this dictionary keyed by ID. An empty row
 * vector leaves it empty, and a repeated ID throws.
 */
namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	public class Achievement : Dictionary<int, TBL.Data.CAchievement>
	{
		public Achievement(ByteBuffer buf)
		{
			var root = TBL.Data.Achievement.GetRootAsAchievement(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				this.Add(obj.ID, obj);
			}
		}
	}
}
