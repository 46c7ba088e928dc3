namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Pet_GradeRatio rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class Pet_GradeRatio : Dictionary<int, TBL.Data.CPet_GradeRatio>
	{
		public Pet_GradeRatio(ByteBuffer buf)
		{
			var root = TBL.Data.Pet_GradeRatio.GetRootAsPet_GradeRatio(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
