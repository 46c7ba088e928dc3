namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of QuestRef rows keyed by Lvl; filled once in the constructor.
	/// </summary>
	public class QuestRef : Dictionary<int, TBL.Data.CQuestRef>
	{
		public QuestRef(ByteBuffer buf)
		{
			var root = TBL.Data.QuestRef.GetRootAsQuestRef(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Lvl, so each Lvl must be unique.
				this.Add(obj.Lvl, obj);
			}
		}
	}
}
