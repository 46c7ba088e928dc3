namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of ArmsBox rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class ArmsBox : Dictionary<int, TBL.Data.CArmsBox>
	{
		public ArmsBox(ByteBuffer buf)
		{
			var root = TBL.Data.ArmsBox.GetRootAsArmsBox(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
