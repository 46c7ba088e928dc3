namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of StageBG rows keyed by MapID; filled once in the constructor.
	/// </summary>
	public class StageBG : Dictionary<int, TBL.Data.CStageBG>
	{
		public StageBG(ByteBuffer buf)
		{
			var root = TBL.Data.StageBG.GetRootAsStageBG(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated MapID, so each MapID must be unique.
				this.Add(obj.MapID, obj);
			}
		}
	}
}
