namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Character rows keyed by ID; filled once in the constructor.
	/// </summary>
	public class Character : Dictionary<int, TBL.Data.CCharacter>
	{
		public Character(ByteBuffer buf)
		{
			var root = TBL.Data.Character.GetRootAsCharacter(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated ID, so each ID must be unique.
				this.Add(obj.ID, obj);
			}
		}
	}
}
