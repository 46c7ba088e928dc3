using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Core.Utils;
using Google.FlatBuffers;
using TBL.Data;
using Xunit;

namespace Game.Tests
{
	// The tests below share the engine's and the game's globals (Global.Info, Global.Data.User, the
	// table manager singleton), so they run one after another.
	[CollectionDefinition("Game", DisableParallelization = true)]
	public class GameCollection
	{
	}

	/// <summary>
	/// Design tables for the tests: rows packed with the generated TBL.Data builders, served the way
	/// the CDN serves them (Version.N.bin, then {Name}.N.bin: FlatBuffer -> base64 -> Zlib.Zip -> AES
	/// with the manager's key placeholders), and loaded by Table.Manager.Init itself. Every table of
	/// TBL.Reader not given is served with no rows.
	/// </summary>
	static class Tables
	{
		const string Key = "YOUR_AES128_KEY", IV = "YOUR_AES128_IV";
		// The manager keeps its table cache under persistentDataPath/TBL, in the run's own folder.
		static readonly string dataPath = GameHost.DataPath;

		public static byte[] Finish(FlatBufferBuilder b, int root)
		{
			b.Finish(root);
			return b.SizedByteArray();
		}

		public static void Load(Table.Manager manager, Dictionary<string, byte[]> tables)
		{
			UnityEngine.Application.persistentDataPath = dataPath;
			// A root without Rows reads as a table with no rows, whatever its type.
			var empty = new FlatBufferBuilder(16);
			empty.StartTable(1);
			byte[] none = Finish(empty, empty.EndTable());

			var files = new Dictionary<string, string>();
			var version = new TBL.Version();
			foreach (FieldInfo f in typeof(TBL.Reader).GetFields())
			{
				byte[] bytes;
				if (!tables.TryGetValue(f.Name, out bytes))
					bytes = none;
				string body = Aes128.Inst.EncryptText(Zlib.Zip(Convert.ToBase64String(bytes)), Key, IV);
				files["/t/bin/EN/" + f.Name + ".1.bin"] = body;
				version[f.Name] = new TBL.Version.Detail { version = 1, md2 = Md5(body) };
			}
			files["/t/bin/EN/Version.1.bin"] = Aes128.Inst.EncryptText(NJson.Encode(version), Key, IV);

			var port = new TcpListener(IPAddress.Loopback, 0);
			port.Start();
			string cdn = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port;
			port.Stop();
			var http = new HttpListener();
			http.Prefixes.Add(cdn + "/");
			http.Start();
			new Thread(delegate()
			{
				try
				{
					while (true)
					{
						HttpListenerContext c = http.GetContext();
						string body;
						c.Response.StatusCode = files.TryGetValue(c.Request.Url.AbsolutePath, out body) ? 200 : 404;
						byte[] data = Encoding.UTF8.GetBytes(body ?? "");
						c.Response.ContentLength64 = data.Length;
						c.Response.OutputStream.Write(data, 0, data.Length);
						c.Response.Close();
					}
				}
				catch (Exception)
				{
				}
			}) { IsBackground = true }.Start();

			try
			{
				Global.Info.CDN = cdn;
				Global.Info.Branch = "t";
				Global.Info.Language = "EN";
				Global.Info.TableVersion = "1";
				IEnumerator init = manager.Init();
				while (init.MoveNext())
				{
				}
			}
			finally
			{
				http.Close();
				Directory.Delete(Path.Combine(dataPath, "TBL"), true);
			}
			Assert.Equal(App.Enum.TABLE_LOAD.END, manager.State);
		}

		static string Md5(string text)
		{
			return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
		}

		static Table.Manager gameTables;

		/// <summary>
		/// The manager singleton with the rows that decoding an account and the Scenario mode read:
		/// ContentPrice rows of the six ticket kinds (Account's tickets read them as they are built)
		/// and the rebirth constants (the account's stats read the last two). Each call also puts a
		/// new User in Global.Data (the game host keeps its own, see GameHost).
		/// </summary>
		public static void LoadGame()
		{
			Global.Data.User = new App.Data.User();
			if (gameTables != null)
			{
				GameHost.SetTables(gameTables);
				return;
			}
			var b = new FlatBufferBuilder(256);
			var prices = new List<Offset<CContentPrice>>();
			foreach (App.Enum.CONTENT_PRICE_TYPE t in Enum.GetValues(typeof(App.Enum.CONTENT_PRICE_TYPE)))
				prices.Add(CContentPrice.CreateCContentPrice(b, (int)t, Max: 5));
			byte[] contentPrice = Finish(b, ContentPrice.CreateContentPrice(b, ContentPrice.CreateRowsVector(b, prices.ToArray())).Value);

			var constants = new Dictionary<string, float>
			{
				{ "REBORN_MIN_STAGE", 50 },
				{ "REBORN_REWARD_PAR0", 2 }, { "REBORN_REWARD_PAR1", 10 }, { "REBORN_REWARD_PAR2", 1 },
				{ "REBORN_REWARD_PAR3", 2 }, { "REBORN_REWARD_PAR4", 100 },
				{ "REBORN_REWARD_PAR1_1", 5 }, { "REBORN_REWARD_PAR2_1", 3 },
				{ "REBORN_REWARD_PAR3_1", 1 }, { "REBORN_REWARD_PAR4_1", 100 },
				{ "REBORN_QUEST_COOLTIME_REWARD", 0 }, { "REBORN_QUEST_COOLTIME_REWARD_MAX", 0 },
			};
			b = new FlatBufferBuilder(256);
			var rows = new List<Offset<CCONST>>();
			foreach (var kv in constants)
				rows.Add(CCONST.CreateCCONST(b, b.CreateString(kv.Key), kv.Value));
			byte[] consts = Finish(b, CONST.CreateCONST(b, CONST.CreateRowsVector(b, rows.ToArray())).Value);

			gameTables = new Table.Manager();
			GameHost.SetTables(gameTables);
			Load(gameTables, new Dictionary<string, byte[]> { { "ContentPrice", contentPrice }, { "CONST", consts } });
		}
	}
}
