/*
 * Fills this dictionary with the Active rows of a FlatBuffers buffer, keyed by ID. A duplicate ID
 * makes Add throw ArgumentException.
 */
namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	public class Active : Dictionary<int, TBL.Data.CActive>
	{
		public Active(ByteBuffer buf)
		{
			var root = TBL.Data.Active.GetRootAsActive(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				this.Add(obj.ID, obj);
			}
		}
	}
}
