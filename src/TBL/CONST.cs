namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of CONST rows keyed by Const; filled once in the constructor.
	/// </summary>
	public class CONST : Dictionary<string, TBL.Data.CCONST>
	{
		public CONST(ByteBuffer buf)
		{
			var root = TBL.Data.CONST.GetRootAsCONST(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Const, so each Const must be unique.
				this.Add(obj.Const, obj);
			}
		}
	}
}
