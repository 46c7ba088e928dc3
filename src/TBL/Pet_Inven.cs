namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Pet_Inven rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class Pet_Inven : Dictionary<int, TBL.Data.CPet_Inven>
	{
		public Pet_Inven(ByteBuffer buf)
		{
			var root = TBL.Data.Pet_Inven.GetRootAsPet_Inven(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
