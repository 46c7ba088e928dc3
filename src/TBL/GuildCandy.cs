namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of GuildCandy rows keyed by CandyID; filled once in the constructor.
	/// </summary>
	public class GuildCandy : Dictionary<int, TBL.Data.CGuildCandy>
	{
		public GuildCandy(ByteBuffer buf)
		{
			var root = TBL.Data.GuildCandy.GetRootAsGuildCandy(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated CandyID, so each CandyID must be unique.
				this.Add(obj.CandyID, obj);
			}
		}
	}
}
