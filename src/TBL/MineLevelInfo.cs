namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of MineLevelInfo rows keyed by LevelID; filled once in the constructor.
	/// </summary>
	public class MineLevelInfo : Dictionary<int, TBL.Data.CMineLevelInfo>
	{
		public MineLevelInfo(ByteBuffer buf)
		{
			var root = TBL.Data.MineLevelInfo.GetRootAsMineLevelInfo(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated LevelID, so each LevelID must be unique.
				this.Add(obj.LevelID, obj);
			}
		}
	}
}
