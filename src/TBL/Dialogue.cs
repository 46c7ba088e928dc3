namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Dialogue rows keyed by Idx; filled once in the constructor.
	/// </summary>
	public class Dialogue : Dictionary<int, TBL.Data.CDialogue>
	{
		public Dialogue(ByteBuffer buf)
		{
			var root = TBL.Data.Dialogue.GetRootAsDialogue(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Idx, so each Idx must be unique.
				this.Add(obj.Idx, obj);
			}
		}
	}
}
