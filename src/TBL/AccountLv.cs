/*
 * Builds a lookup of AccountLv FlatBuffers rows keyed by AccountLevel, adding them in buffer
 * order. A repeated level makes Add throw.
 */
namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	public class AccountLv : Dictionary<int, TBL.Data.CAccountLv>
	{
		public AccountLv(ByteBuffer buf)
		{
			var root = TBL.Data.AccountLv.GetRootAsAccountLv(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				this.Add(obj.AccountLevel, obj);
			}
		}
	}
}
