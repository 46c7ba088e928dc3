namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of PlanetStageReward2 rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class PlanetStageReward2 : Dictionary<int, TBL.Data.CPlanetStageReward2>
	{
		public PlanetStageReward2(ByteBuffer buf)
		{
			var root = TBL.Data.PlanetStageReward2.GetRootAsPlanetStageReward2(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
