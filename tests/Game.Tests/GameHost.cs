using System;
using System.IO;
using System.Reflection;
using App.Enum;
using Core.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The game as the Player runs it, for the tests of the [Collection("Game")]: the server stand-in
	/// in-process on a free port with data/tables, the Player's own setup (Player.Host) on the run's
	/// fresh device folder, the Logo scene, and frames without wall-clock waits until the main screen shows
	/// (AssetPanel and MainPanel active; a terms panel on the way is agreed by its clicks).
	/// Start() runs all that once; later calls put back the game's globals that the table tests
	/// (Tables.cs) swap for their own, and the main screen if a test left the game elsewhere.
	/// </summary>
	public static class GameHost
	{
		public static GameServer.Server Server { get; private set; }

		/// <summary>The server's stored account of this device (by the userKey the client keeps).</summary>
		public static GameServer.Player Account { get { return Server.Store.Find(Global.Info.UserKey); } }

		/// <summary>Dump(null) of the main screen as it first showed.</summary>
		public static string StartScreen { get; private set; }

		/// <summary>
		/// The device folder of this test run, shared with the table tests (Tables.cs): the game's
		/// globals keep the paths they see first (Global.Info's user key and local files).
		/// </summary>
		internal static readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

		static Table.Manager tables;
		static App.Data.User user;
		static string cdn, branch, language, tableVersion;

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void SetDataPath()
		{
			if (Directory.Exists(DataPath))
				Directory.Delete(DataPath, true);
			Directory.CreateDirectory(DataPath);
			Application.persistentDataPath = DataPath;
		}

		public static void Start()
		{
			if (Server != null)
			{
				Assert.True(tables != null, "the game did not reach the main screen (see the first test that started it)");
				Restore();
				// A test that left the game elsewhere (another scene, the main panels gone) does
				// not hold up the next: the stage scene is loaded again.
				if (!MainScreen())
				{
					Global.Manager.UI.Panel.LoadStageScene(false);
					Assert.True(RunUntil(MainScreen, 120), "no way back to the main screen:\n" + Dump(null));
				}
				return;
			}
			Server = GameServer.Server.Start("127.0.0.1", 0, null, null);
			SeasonSchedule(GUILD_SEASON_STATE.COLLECT);
			SetTables(new Table.Manager());
			Global.Data.User = new App.Data.User();
			Player.Host.Setup(DataPath, Server.SocketUrl, Server.HttpBase, null);
			Player.Host.RegisterScenes();
			Engine.RealTime = false;
			SceneManager.LoadScene("Logo");

			Assert.True(RunUntil(() => MainScreen() || Find("GOTerms1ChkBtnGrp") != null, 300), "no main screen nor terms panel:\n" + Dump(null));
			if (!MainScreen())
			{
				Click("GOTerms1ChkBtnGrp");
				Click("GOTerms2ChkBtnGrp");
				Click("GOConfirmBtn");
			}
			Assert.True(RunUntil(MainScreen, 120), "no main screen:\n" + Dump(null));
			StartScreen = Dump(null);

			tables = Singleton<Table.Manager>.Inst;
			user = Global.Data.User;
			cdn = Global.Info.CDN;
			branch = Global.Info.Branch;
			language = Global.Info.Language;
			tableVersion = Global.Info.TableVersion;
		}

		/// <summary>
		/// The server's guild season schedule (CONST Guild_Season_Collect_Time and _Calc_Time, in
		/// the server's rows) set so that the whole week is in the state given: the tests run in
		/// the collecting time, whatever the hour of the week, unless one sets another.
		/// </summary>
		public static void SeasonSchedule(GUILD_SEASON_STATE state)
		{
			GameServer.Tables rows = ServerTables();
			rows.Row("CONST", "Const", "Guild_Season_Collect_Time")["Value"] = state == GUILD_SEASON_STATE.COLLECT ? 604800 : 0;
			rows.Row("CONST", "Const", "Guild_Season_Calc_Time")["Value"] = state == GUILD_SEASON_STATE.CALCULATING ? 604800 : 0;
		}

		/// <summary>The server's design table rows, which a test may change for its run.</summary>
		public static GameServer.Tables ServerTables()
		{
			object api = typeof(GameServer.Server).GetField("api", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Server);
			return (GameServer.Tables)api.GetType().GetField("tables", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(api);
		}

		static bool MainScreen()
		{
			string scene = SceneManager.GetActiveScene().name;
			return (scene == "Scenario" || scene == "Planet") && Find("AssetPanel") != null && Find("MainPanel") != null;
		}

		static void Restore()
		{
			SetTables(tables);
			Global.Data.User = user;
			Application.persistentDataPath = DataPath;
			Global.Info.CDN = cdn;
			Global.Info.Branch = branch;
			Global.Info.Language = language;
			Global.Info.TableVersion = tableVersion;
		}

		/// <summary>The table manager singleton (the table tests load their own rows into one of their own).</summary>
		internal static void SetTables(Table.Manager manager)
		{
			typeof(Singleton<Table.Manager>).GetField("inst", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, manager);
		}

		/// <summary>
		/// Runs frames until cond holds (true) or maxGameSeconds of game time pass (false). While a
		/// request is on its way the frames wait a little for the server, so the game's own timeouts
		/// (counted in game time) do not run out ahead of it.
		/// </summary>
		public static bool RunUntil(Func<bool> cond, float maxGameSeconds)
		{
			float end = Time.realtimeSinceStartup + maxGameSeconds;
			while (!cond())
			{
				if (Time.realtimeSinceStartup >= end)
					return false;
				Engine.Step();
				if (NetBusy())
					System.Threading.Thread.Sleep(1);
			}
			return true;
		}

		public static void Wait(float seconds)
		{
			RunUntil(() => false, seconds);
		}

		/// <summary>One frame that many seconds long, as on a busy device.</summary>
		public static void LongFrame(float seconds)
		{
			float step = Engine.FrameStep;
			Engine.FrameStep = seconds;
			Engine.Step();
			Engine.FrameStep = step;
		}

		static readonly FieldInfo[] net = Array.ConvertAll(new[] { "bTerminated", "_st", "isReady", "waitHeartBeat", "waitMap", "waitList" },
			name => typeof(App.Net.ApiTrans).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance));

		static bool NetBusy()
		{
			App.Net.ApiTrans api = Singleton<App.Net.ApiTrans>.Inst;
			if ((bool)net[0].GetValue(api))
				return false;
			return (App.Net.ApiTrans.STATE)net[1].GetValue(api) != App.Net.ApiTrans.STATE.CONNTECTED || !(bool)net[2].GetValue(api)
				|| (bool)net[3].GetValue(api) || ((System.Collections.ICollection)net[4].GetValue(api)).Count > 0
				|| ((System.Collections.ICollection)net[5].GetValue(api)).Count > 0;
		}

		/// <summary>The active object at path (see Player.Host.FindActive), or null.</summary>
		public static GameObject Find(string path)
		{
			return Player.Host.FindActive(path);
		}

		/// <summary>Taps the active object at path through NGUI's click path.</summary>
		public static void Click(string path)
		{
			GameObject go = Find(path);
			Assert.True(go != null, "no active object '" + path + "' to click:\n" + Dump(null));
			UICamera.Click(go);
		}

		/// <summary>The active UI tree at path (null: all of UI Root) with texts, sprites and values.</summary>
		public static string Dump(string path)
		{
			GameObject go = Find(path ?? "UI Root");
			return go == null ? "(no active object '" + path + "')" : Player.Host.Dump(go);
		}
	}
}
