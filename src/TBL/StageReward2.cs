namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of StageReward2 rows keyed by ID; filled once in the constructor.
	/// </summary>
	public class StageReward2 : Dictionary<int, TBL.Data.CStageReward2>
	{
		public StageReward2(ByteBuffer buf)
		{
			var root = TBL.Data.StageReward2.GetRootAsStageReward2(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated ID, so each ID must be unique.
				this.Add(obj.ID, obj);
			}
		}
	}
}
