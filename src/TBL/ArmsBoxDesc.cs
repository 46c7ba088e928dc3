namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of ArmsBoxDesc rows keyed by Idx; filled once in the constructor.
	/// </summary>
	public class ArmsBoxDesc : Dictionary<int, TBL.Data.CArmsBoxDesc>
	{
		public ArmsBoxDesc(ByteBuffer buf)
		{
			var root = TBL.Data.ArmsBoxDesc.GetRootAsArmsBoxDesc(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Idx, so each Idx must be unique.
				this.Add(obj.Idx, obj);
			}
		}
	}
}
