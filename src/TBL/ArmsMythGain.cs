namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of ArmsMythGain rows keyed by Index; filled once in the constructor.
	/// </summary>
	public class ArmsMythGain : Dictionary<int, TBL.Data.CArmsMythGain>
	{
		public ArmsMythGain(ByteBuffer buf)
		{
			var root = TBL.Data.ArmsMythGain.GetRootAsArmsMythGain(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated Index, so each Index must be unique.
				this.Add(obj.Index, obj);
			}
		}
	}
}
