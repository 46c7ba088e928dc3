namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of ArmsTranscendence rows keyed by Grade; filled once in the constructor.
	/// </summary>
	public class ArmsTranscendence : Dictionary<int, TBL.Data.CArmsTranscendence>
	{
		public ArmsTranscendence(ByteBuffer buf)
		{
			var root = TBL.Data.ArmsTranscendence.GetRootAsArmsTranscendence(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Grade, so each Grade must be unique.
				this.Add(obj.Grade, obj);
			}
		}
	}
}
