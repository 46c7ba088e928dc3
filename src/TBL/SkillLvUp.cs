namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of SkillLvUp rows keyed by Level; filled once in the constructor.
	/// </summary>
	public class SkillLvUp : Dictionary<int, TBL.Data.CSkillLvUp>
	{
		public SkillLvUp(ByteBuffer buf)
		{
			var root = TBL.Data.SkillLvUp.GetRootAsSkillLvUp(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Level, so each Level must be unique.
				this.Add(obj.Level, obj);
			}
		}
	}
}
