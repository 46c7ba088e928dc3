namespace TBL
{
	using Google.FlatBuffers;
	using System.Collections.Generic;

	/// <summary>
	/// The table list of one data set (Version.{n}.bin): table name -> its file entry. Table.Manager
	/// fills local and buf while it loads; Reader then reads every table from buf.
	/// </summary>
	public class Version : Dictionary<string, Version.Detail>
	{
		public class Detail
		{
			/// <summary>File version; the files are {name}.{version}.bin on the CDN and .tbl in the cache.</summary>
			public int version;
			/// <summary>MD5 (hex) of the table's FlatBuffer bytes; only logged.</summary>
			public string md1;
			/// <summary>MD5 (hex) of the stored file text; a cached file is reused when it matches.</summary>
			public string md2;
			/// <summary>Client side: path of the cached file.</summary>
			public string local;
			/// <summary>Client side: the decoded FlatBuffer.</summary>
			public ByteBuffer buf;
		}
	}
}
