namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of MissionCharBonus rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class MissionCharBonus : Dictionary<int, TBL.Data.CMissionCharBonus>
	{
		public MissionCharBonus(ByteBuffer buf)
		{
			var root = TBL.Data.MissionCharBonus.GetRootAsMissionCharBonus(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
