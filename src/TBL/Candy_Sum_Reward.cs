namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Candy_Sum_Reward rows keyed by ID; filled once in the constructor.
	/// </summary>
	public class Candy_Sum_Reward : Dictionary<int, TBL.Data.CCandy_Sum_Reward>
	{
		public Candy_Sum_Reward(ByteBuffer buf)
		{
			var root = TBL.Data.Candy_Sum_Reward.GetRootAsCandy_Sum_Reward(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated ID, so each ID must be unique.
				this.Add(obj.ID, obj);
			}
		}
	}
}
