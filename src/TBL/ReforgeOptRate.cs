namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of ReforgeOptRate rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class ReforgeOptRate : Dictionary<int, TBL.Data.CReforgeOptRate>
	{
		public ReforgeOptRate(ByteBuffer buf)
		{
			var root = TBL.Data.ReforgeOptRate.GetRootAsReforgeOptRate(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
