// The start (host program): does the part of the host that Unity does for these scripts and no more.
// It sets the device folder and the server addresses, fills the scene registry, loads "Logo" and runs
// frames in real time. Typed commands stand in for the device's screen and touch; they are read from
// stdin between frames:
//   click <object path>   taps the active object (NGUI's click path), e.g. click GOTerms1ChkBtnGrp
//   dump [path]           prints the active UI tree (default: UI Root) with label texts, sprite names
//                         and slider/toggle/input values
//   wait <seconds>        lets that much game time run before the next command
//   quit                  ends the run
// A path starts at a root object ("UI Root/...", "GameManager/...") or anywhere below UI Root (e.g.
// "MainPanel/Container/RBBtnGrp/MenuBtn", "GOTerms1ChkBtnGrp").
//
// dotnet run --project examples/Player [-- --data DIR --url ws://HOST:PORT/api-event-socket --s3 http://HOST:PORT]
// Each setting also comes from the environment: PLAYER_DATA, PLAYER_URL, PLAYER_S3, PLAYER_RESOURCES.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
	public static class Program
	{
		static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
		static float waitUntil;

		public static int Main(string[] args)
		{
			Application.persistentDataPath = Setting(args, "data", Path.Combine(Path.GetTempPath(), "Player"));
			Directory.CreateDirectory(Application.persistentDataPath);
			Engine.ResourcesRoot = Setting(args, "resources", FindResources());
			Global.Info.URL = Setting(args, "url", "ws://127.0.0.1:8080/api-event-socket");
			Global.Info.S3 = Setting(args, "s3", "http://127.0.0.1:8080");

			RegisterScenes();
			SceneManager.LoadScene("Logo");

			Console.WriteLine("> commands: click <path> | dump [path] | wait <seconds> | quit");
			Thread input = new Thread(ReadInput);
			input.IsBackground = true;
			input.Start();

			Engine.RealTime = true;
			while (Engine.Running)
			{
				RunCommands();
				Engine.Step();
			}
			return 0;
		}

		// Each scene's root objects: the Logo scene's GameManager and AppMain, the other scenes'
		// GameBase controller; every scene has its Main Camera.
		static void RegisterScenes()
		{
			SceneManager.Register("Logo", delegate
			{
				MainCamera();
				new GameObject("GameManager").AddComponent<GameManager>();
				new GameObject("AppMain").AddComponent<AppMain>();
			});
			Scene<global::Scenario>("Scenario");
			Scene<global::Planet>("Planet");
			Scene<global::Dungeon>("Dungeon");
			Scene<global::DungeonJoin>("DungeonJoin");
			Scene<global::PvP>("PvP");
			Scene<global::Raid>("Raid");
			Scene<global::CapsuleKingdom>("CapsuleKingdom");
			Scene<global::DefenseBattle>("DefenseBattle");
			Scene<global::Goodnight>("Goodnight");
		}

		static void Scene<T>(string name) where T : GameBase
		{
			SceneManager.Register(name, delegate
			{
				MainCamera();
				new GameObject(name).AddComponent<T>();
			});
		}

		static void MainCamera()
		{
			GameObject cam = new GameObject("Main Camera");
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
		}

		// ---- typed commands

		static void ReadInput()
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				commands.Enqueue(line);
		}

		static void RunCommands()
		{
			string line;
			while (Time.realtimeSinceStartup >= waitUntil && commands.TryDequeue(out line))
			{
				line = line.Trim();
				int space = line.IndexOf(' ');
				string cmd = space < 0 ? line : line.Substring(0, space);
				string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
				try
				{
					switch (cmd)
					{
						case "":
							break;
						case "click":
							GameObject go = FindActive(arg);
							if (go == null)
								Console.WriteLine("> click: no active object '{0}'", arg);
							else
								UICamera.Click(go);
							break;
						case "dump":
							GameObject top = FindActive(arg.Length == 0 ? "UI Root" : arg);
							if (top == null)
								Console.WriteLine("> dump: no active object '{0}'", arg);
							else
								Console.Write(Dump(top, new StringBuilder(), 0));
							break;
						case "wait":
							waitUntil = Time.realtimeSinceStartup + float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture);
							break;
						case "quit":
							Application.Quit();
							return;
						default:
							Console.WriteLine("> commands: click <path> | dump [path] | wait <seconds> | quit");
							break;
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("> {0}: {1}", cmd, e);
				}
			}
		}

		// An active object by path: "UI Root/..." or a root object's name first, else the first
		// active object under UI Root that the path leads to (panels made in the Logo scene have
		// no name: the game's pool gives them none there).
		static GameObject FindActive(string path)
		{
			string[] parts = path.Split(new char[] { '/' }, 2);
			GameObject ui = Time.frameCount > 0 ? Global.Manager.UI.Panel.UIRoot : null;
			GameObject root = parts[0] == "UI Root" ? ui : GameObject.Find(parts[0]);
			Transform t = null;
			if (root != null)
				t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
			if (t == null && ui != null)
				t = FindBelow(ui.transform, path);
			return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
		}

		static Transform FindBelow(Transform parent, string path)
		{
			Transform t = parent.Find(path);
			if (t != null && t.gameObject.activeInHierarchy)
				return t;
			foreach (Transform child in parent)
			{
				if (!child.gameObject.activeSelf)
					continue;
				t = FindBelow(child, path);
				if (t != null)
					return t;
			}
			return null;
		}

		static StringBuilder Dump(GameObject go, StringBuilder sb, int depth)
		{
			sb.Append(' ', depth * 2).Append(string.IsNullOrEmpty(go.name) ? "(no name)" : go.name);
			UILabel label = go.GetComponent<UILabel>();
			if (label != null)
				sb.Append(" \"").Append(label.text).Append('"');
			UISprite sprite = go.GetComponent<UISprite>();
			if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName))
				sb.Append(" [").Append(sprite.spriteName).Append(']');
			UIProgressBar bar = go.GetComponent<UIProgressBar>();
			if (bar != null)
				sb.Append(" value=").Append(bar.value);
			UIToggle toggle = go.GetComponent<UIToggle>();
			if (toggle != null)
				sb.Append(" value=").Append(toggle.value);
			UIInput input = go.GetComponent<UIInput>();
			if (input != null)
				sb.Append(" value=\"").Append(input.value).Append('"');
			sb.Append('\n');
			foreach (Transform child in go.transform)
				if (child.gameObject.activeSelf)
					Dump(child.gameObject, sb, depth + 1);
			return sb;
		}

		// ---- settings

		static string Setting(string[] args, string name, string fallback)
		{
			for (int i = 0; i + 1 < args.Length; i++)
				if (args[i] == "--" + name)
					return args[i + 1];
			string env = Environment.GetEnvironmentVariable("PLAYER_" + name.ToUpperInvariant());
			return string.IsNullOrEmpty(env) ? fallback : env;
		}

		// src/Resources above the working folder or the program's folder.
		static string FindResources()
		{
			foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string dir = Path.Combine(d.FullName, "src", "Resources");
					if (Directory.Exists(dir))
						return dir;
				}
			return Path.Combine("src", "Resources");
		}
	}
}
