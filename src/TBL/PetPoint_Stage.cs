namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of PetPoint_Stage rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class PetPoint_Stage : Dictionary<int, TBL.Data.CPetPoint_Stage>
	{
		public PetPoint_Stage(ByteBuffer buf)
		{
			var root = TBL.Data.PetPoint_Stage.GetRootAsPetPoint_Stage(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
