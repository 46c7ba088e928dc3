namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Guild_Raid rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class Guild_Raid : Dictionary<int, TBL.Data.CGuild_Raid>
	{
		public Guild_Raid(ByteBuffer buf)
		{
			var root = TBL.Data.Guild_Raid.GetRootAsGuild_Raid(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
