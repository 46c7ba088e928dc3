namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of PetReleaseReward rows keyed by Level; filled once in the constructor.
	/// </summary>
	public class PetReleaseReward : Dictionary<int, TBL.Data.CPetReleaseReward>
	{
		public PetReleaseReward(ByteBuffer buf)
		{
			var root = TBL.Data.PetReleaseReward.GetRootAsPetReleaseReward(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Level, so each Level must be unique.
				this.Add(obj.Level, obj);
			}
		}
	}
}
