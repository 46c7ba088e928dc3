namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of StillImage rows keyed by Idx; filled once in the constructor.
	/// </summary>
	public class StillImage : Dictionary<int, TBL.Data.CStillImage>
	{
		public StillImage(ByteBuffer buf)
		{
			var root = TBL.Data.StillImage.GetRootAsStillImage(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Idx, so each Idx must be unique.
				this.Add(obj.Idx, obj);
			}
		}
	}
}
