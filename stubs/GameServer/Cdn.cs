// Stand-in for the game's CDN and S3 buckets (online services): the table files, packed at start
// from data/tables/<Table>.json the way Table.Manager reads them, the maintenance file and the
// ranking files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Core.Utils;
using LitJson;

namespace GameServer
{
	public class Cdn
	{
		/// <summary>The table set version: _client_login's table, Version.{n}.bin.</summary>
		public const string TableVersion = "1";
		/// <summary>The version of every table file, {Name}.{n}.bin.</summary>
		const int FileVersion = 1;

		// File name under {branch}/bin/{lang}/ -> body; the same set for every branch and language.
		readonly Dictionary<string, string> files = new Dictionary<string, string>();

		public Cdn(string tablesDir)
		{
			JsonData version = new JsonData();
			version.SetJsonType(JsonType.Object);
			foreach (string name in TableNames())
			{
				string path = Path.Combine(tablesDir, name + ".json");
				if (!File.Exists(path))
					throw new FileNotFoundException("table data missing: " + path);
				byte[] bytes;
				try
				{
					bytes = TablePacker.Pack(name, File.ReadAllText(path));
				}
				catch (Exception e)
				{
					throw new InvalidDataException(path + ": " + (e.InnerException ?? e).Message, e);
				}
				// Table.Manager.ReadTBL: AES decrypt -> Zlib.UnZip -> base64 -> FlatBuffer bytes.
				string zip = Zlib.Zip(Convert.ToBase64String(bytes));
				string body = Aes128.Inst.EncryptText(zip, Keys.TableKey, Keys.TableIV);
				files[string.Format("{0}.{1}.bin", name, FileVersion)] = body;

				JsonData detail = new JsonData();
				detail["version"] = FileVersion;
				detail["md1"] = Md5(bytes);
				detail["md2"] = Md5(Encoding.UTF8.GetBytes(body));
				version[name] = detail;
			}
			// Version.{n}.bin is AES of the JSON, no zip.
			files["Version." + TableVersion + ".bin"] = Aes128.Inst.EncryptText(version.ToJson(), Keys.TableKey, Keys.TableIV);
		}

		/// <summary>
		/// The body for a GET path, or null (404): {branch}/bin/{lang}/{file}, {branch}/game.json
		/// (no maintenance), {branch}/rank/... (empty: the client then shows empty lists).
		/// </summary>
		public string Get(string path)
		{
			string[] parts = (path ?? string.Empty).Trim('/').Split('/');
			if (parts.Length == 4 && parts[1] == "bin")
			{
				string body;
				return files.TryGetValue(parts[3], out body) ? body : null;
			}
			if (parts.Length == 2 && parts[1] == "game.json")
				return "{\"flag\":0}";
			if (parts.Length > 2 && parts[1] == "rank")
				return string.Empty;
			return null;
		}

		/// <summary>
		/// Every table the client's TBL.Data code defines (the 117 that TBL.Reader reads): the root
		/// types with a GetRootAs{Name}.
		/// </summary>
		public static IEnumerable<string> TableNames()
		{
			return typeof(TBL.Reader).Assembly.GetTypes()
				.Where(t => t.Namespace == "TBL.Data" && t.GetMethod("GetRootAs" + t.Name, new Type[] { typeof(Google.FlatBuffers.ByteBuffer) }) != null
					&& t.GetMethod("CreateRowsVector") != null)
				.Select(t => t.Name)
				.OrderBy(n => n, StringComparer.Ordinal);
		}

		static string Md5(byte[] data)
		{
			using (MD5 md5 = MD5.Create())
			{
				StringBuilder sb = new StringBuilder();
				foreach (byte b in md5.ComputeHash(data))
					sb.Append(b.ToString("x2"));
				return sb.ToString();
			}
		}
	}
}
