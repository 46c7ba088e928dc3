namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of DungeonData rows keyed by ID; filled once in the constructor.
	/// </summary>
	public class DungeonData : Dictionary<int, TBL.Data.CDungeonData>
	{
		public DungeonData(ByteBuffer buf)
		{
			var root = TBL.Data.DungeonData.GetRootAsDungeonData(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated ID, so each ID must be unique.
				this.Add(obj.ID, obj);
			}
		}
	}
}
