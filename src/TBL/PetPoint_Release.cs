namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of PetPoint_Release rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class PetPoint_Release : Dictionary<int, TBL.Data.CPetPoint_Release>
	{
		public PetPoint_Release(ByteBuffer buf)
		{
			var root = TBL.Data.PetPoint_Release.GetRootAsPetPoint_Release(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
