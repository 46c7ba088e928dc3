namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Billing rows keyed by ProductID; filled once in the constructor.
	/// </summary>
	public class Billing : Dictionary<int, TBL.Data.CBilling>
	{
		public Billing(ByteBuffer buf)
		{
			var root = TBL.Data.Billing.GetRootAsBilling(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated ProductID, so each ProductID must be unique.
				this.Add(obj.ProductID, obj);
			}
		}
	}
}
