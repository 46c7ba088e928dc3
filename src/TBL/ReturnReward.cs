namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of ReturnReward rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class ReturnReward : Dictionary<int, TBL.Data.CReturnReward>
	{
		public ReturnReward(ByteBuffer buf)
		{
			var root = TBL.Data.ReturnReward.GetRootAsReturnReward(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
