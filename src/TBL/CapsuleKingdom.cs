namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of CapsuleKingdom rows keyed by Stage; filled once in the constructor.
	/// </summary>
	public class CapsuleKingdom : Dictionary<int, TBL.Data.CCapsuleKingdom>
	{
		public CapsuleKingdom(ByteBuffer buf)
		{
			var root = TBL.Data.CapsuleKingdom.GetRootAsCapsuleKingdom(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Stage, so each Stage must be unique.
				this.Add(obj.Stage, obj);
			}
		}
	}
}
