namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Costume_Ability rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class Costume_Ability : Dictionary<int, TBL.Data.CCostume_Ability>
	{
		public Costume_Ability(ByteBuffer buf)
		{
			var root = TBL.Data.Costume_Ability.GetRootAsCostume_Ability(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
