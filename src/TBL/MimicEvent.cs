namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of MimicEvent rows keyed by EventID; filled once in the constructor.
	/// </summary>
	public class MimicEvent : Dictionary<int, TBL.Data.CMimicEvent>
	{
		public MimicEvent(ByteBuffer buf)
		{
			var root = TBL.Data.MimicEvent.GetRootAsMimicEvent(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated EventID, so each EventID must be unique.
				this.Add(obj.EventID, obj);
			}
		}
	}
}
