namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Passive rows keyed by ID; filled once in the constructor.
	/// </summary>
	public class Passive : Dictionary<int, TBL.Data.CPassive>
	{
		public Passive(ByteBuffer buf)
		{
			var root = TBL.Data.Passive.GetRootAsPassive(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated ID, so each ID must be unique.
				this.Add(obj.ID, obj);
			}
		}
	}
}
