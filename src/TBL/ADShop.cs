/*
 * Indexes every row of an ADShop FlatBuffers buffer by its Index field. If two rows share an
 * Index, Add throws ArgumentException.
 */
namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	public class ADShop : Dictionary<int, TBL.Data.CADShop>
	{
		public ADShop(ByteBuffer buf)
		{
			var root = TBL.Data.ADShop.GetRootAsADShop(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				this.Add(obj.Index, obj);
			}
		}
	}
}
