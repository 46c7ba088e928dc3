/*
 * Reads every row of an AccountReward FlatBuffers buffer into this dictionary under the row's
 * Index. An Index that appears twice makes Add throw ArgumentException.
 */
namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	public class AccountReward : Dictionary<int, TBL.Data.CAccountReward>
	{
		public AccountReward(ByteBuffer buf)
		{
			var root = TBL.Data.AccountReward.GetRootAsAccountReward(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				this.Add(obj.Index, obj);
			}
		}
	}
}
