namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of MineRewardInfo rows keyed by Idx; filled once in the constructor.
	/// </summary>
	public class MineRewardInfo : Dictionary<int, TBL.Data.CMineRewardInfo>
	{
		public MineRewardInfo(ByteBuffer buf)
		{
			var root = TBL.Data.MineRewardInfo.GetRootAsMineRewardInfo(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Idx, so each Idx must be unique.
				this.Add(obj.Idx, obj);
			}
		}
	}
}
