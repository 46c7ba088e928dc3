using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Core.Utils
{
	/// <summary>
	/// Text compression for the wire and the table files: zlib stream of the UTF-8 bytes, as
	/// base64 text.
	/// </summary>
	public static class Zlib
	{
		public static string Zip(string text)
		{
			byte[] data = Encoding.UTF8.GetBytes(text);
			using (MemoryStream output = new MemoryStream())
			{
				using (ZLibStream z = new ZLibStream(output, CompressionLevel.Optimal, true))
					z.Write(data, 0, data.Length);
				return Convert.ToBase64String(output.ToArray());
			}
		}

		/// <summary>
		/// Reads a zlib stream, and also a gzip stream or raw deflate data.
		/// </summary>
		public static string UnZip(string text)
		{
			byte[] data = Convert.FromBase64String(text.Trim());
			if (data.Length == 0)
				return string.Empty;

			using (MemoryStream input = new MemoryStream(data))
			using (Stream z = Open(input, data))
			using (MemoryStream output = new MemoryStream())
			{
				z.CopyTo(output);
				return Encoding.UTF8.GetString(output.ToArray());
			}
		}

		private static Stream Open(Stream input, byte[] data)
		{
			if (data.Length >= 2 && data[0] == 0x1F && data[1] == 0x8B)
				return new GZipStream(input, CompressionMode.Decompress);
			if (data.Length >= 2 && (data[0] & 0x0F) == 8 && ((data[0] << 8) | data[1]) % 31 == 0)
				return new ZLibStream(input, CompressionMode.Decompress);
			return new DeflateStream(input, CompressionMode.Decompress);
		}
	}
}
