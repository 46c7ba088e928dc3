namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Helper rows keyed by ID; filled once in the constructor.
	/// </summary>
	public class Helper : Dictionary<int, TBL.Data.CHelper>
	{
		public Helper(ByteBuffer buf)
		{
			var root = TBL.Data.Helper.GetRootAsHelper(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated ID, so each ID must be unique.
				this.Add(obj.ID, obj);
			}
		}
	}
}
