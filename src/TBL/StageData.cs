namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of StageData rows keyed by Stage; filled once in the constructor.
	/// </summary>
	public class StageData : Dictionary<int, TBL.Data.CStageData>
	{
		public StageData(ByteBuffer buf)
		{
			var root = TBL.Data.StageData.GetRootAsStageData(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Stage, so each Stage must be unique.
				this.Add(obj.Stage, obj);
			}
		}
	}
}
