namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of AlphabetEvent rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class AlphabetEvent : Dictionary<int, TBL.Data.CAlphabetEvent>
	{
		public AlphabetEvent(ByteBuffer buf)
		{
			var root = TBL.Data.AlphabetEvent.GetRootAsAlphabetEvent(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
