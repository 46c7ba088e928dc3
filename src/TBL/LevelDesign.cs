namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of LevelDesign rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class LevelDesign : Dictionary<int, TBL.Data.CLevelDesign>
	{
		public LevelDesign(ByteBuffer buf)
		{
			var root = TBL.Data.LevelDesign.GetRootAsLevelDesign(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
