namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of PetsLvUp rows keyed by Level; filled once in the constructor.
	/// </summary>
	public class PetsLvUp : Dictionary<int, TBL.Data.CPetsLvUp>
	{
		public PetsLvUp(ByteBuffer buf)
		{
			var root = TBL.Data.PetsLvUp.GetRootAsPetsLvUp(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Level, so each Level must be unique.
				this.Add(obj.Level, obj);
			}
		}
	}
}
