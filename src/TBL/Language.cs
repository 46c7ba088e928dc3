namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;
	
	/// <summary>
	/// Lookup of Language rows keyed by CountryCode; filled once in the constructor.
	/// </summary>
	public class Language : Dictionary<string, TBL.Data.CLanguage>
	{
		public Language(ByteBuffer buf)
		{
			var root = TBL.Data.Language.GetRootAsLanguage(buf);
			for (int i = 0; i < root.RowsLength; i++)
			{
				var obj = root.Rows(i).Value;
				// Add throws on a repeated CountryCode, so each CountryCode must be unique.
				this.Add(obj.CountryCode, obj);
			}
		}
	}
}
