namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of PetsPassive rows keyed by ID; filled once in the constructor.
	/// </summary>
	public class PetsPassive : Dictionary<int, TBL.Data.CPetsPassive>
	{
		public PetsPassive(ByteBuffer buf)
		{
			var root = TBL.Data.PetsPassive.GetRootAsPetsPassive(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated ID, so each ID must be unique.
				this.Add(obj.ID, obj);
			}
		}
	}
}
