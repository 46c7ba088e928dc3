namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Dispel rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class Dispel : Dictionary<int, TBL.Data.CDispel>
	{
		public Dispel(ByteBuffer buf)
		{
			var root = TBL.Data.Dispel.GetRootAsDispel(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
