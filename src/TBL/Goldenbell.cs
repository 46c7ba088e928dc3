namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Goldenbell rows keyed by ItemID; filled once in the constructor.
	/// </summary>
	public class Goldenbell : Dictionary<int, TBL.Data.CGoldenbell>
	{
		public Goldenbell(ByteBuffer buf)
		{
			var root = TBL.Data.Goldenbell.GetRootAsGoldenbell(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated ItemID, so each ItemID must be unique.
				this.Add(obj.ItemID, obj);
			}
		}
	}
}
