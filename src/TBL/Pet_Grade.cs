namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Pet_Grade rows keyed by Grade; filled once in the constructor.
	/// </summary>
	public class Pet_Grade : Dictionary<int, TBL.Data.CPet_Grade>
	{
		public Pet_Grade(ByteBuffer buf)
		{
			var root = TBL.Data.Pet_Grade.GetRootAsPet_Grade(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Grade, so each Grade must be unique.
				this.Add(obj.Grade, obj);
			}
		}
	}
}
