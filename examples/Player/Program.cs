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
			Host.Setup(Setting(args, "data", Path.Combine(Path.GetTempPath(), "Player")), Setting(args, "url", "ws://127.0.0.1:8080/api-event-socket"),
				Setting(args, "s3", "http://127.0.0.1:8080"), Setting(args, "resources", null));
			Host.RegisterScenes();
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
							GameObject go = Host.FindActive(arg);
							if (go == null)
								Console.WriteLine("> click: no active object '{0}'", arg);
							else
								UICamera.Click(go);
							break;
						case "dump":
							GameObject top = Host.FindActive(arg.Length == 0 ? "UI Root" : arg);
							if (top == null)
								Console.WriteLine("> dump: no active object '{0}'", arg);
							else
								Console.Write(Host.Dump(top));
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

		// ---- settings

		static string Setting(string[] args, string name, string fallback)
		{
			for (int i = 0; i + 1 < args.Length; i++)
				if (args[i] == "--" + name)
					return args[i + 1];
			string env = Environment.GetEnvironmentVariable("PLAYER_" + name.ToUpperInvariant());
			return string.IsNullOrEmpty(env) ? fallback : env;
		}
	}
}
