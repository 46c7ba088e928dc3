namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Costume rows keyed by CostumeID; filled once in the constructor.
	/// </summary>
	public class Costume : Dictionary<int, TBL.Data.CCostume>
	{
		public Costume(ByteBuffer buf)
		{
			var root = TBL.Data.Costume.GetRootAsCostume(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated CostumeID, so each CostumeID must be unique.
				this.Add(obj.CostumeID, obj);
			}
		}
	}
}
