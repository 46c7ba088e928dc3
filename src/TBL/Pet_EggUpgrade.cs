namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Pet_EggUpgrade rows keyed by Idx; filled once in the constructor.
	/// </summary>
	public class Pet_EggUpgrade : Dictionary<int, TBL.Data.CPet_EggUpgrade>
	{
		public Pet_EggUpgrade(ByteBuffer buf)
		{
			var root = TBL.Data.Pet_EggUpgrade.GetRootAsPet_EggUpgrade(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Idx, so each Idx must be unique.
				this.Add(obj.Idx, obj);
			}
		}
	}
}
