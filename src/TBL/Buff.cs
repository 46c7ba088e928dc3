namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Buff rows keyed by SeqNo; filled once in the constructor.
	/// </summary>
	public class Buff : Dictionary<int, TBL.Data.CBuff>
	{
		public Buff(ByteBuffer buf)
		{
			var root = TBL.Data.Buff.GetRootAsBuff(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated SeqNo, so each SeqNo must be unique.
				this.Add(obj.SeqNo, obj);
			}
		}
	}
}
