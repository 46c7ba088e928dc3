// The start (host program): does the part of the host that Unity does for these scripts and no more.
// It sets the device folder and the server addresses, fills the scene registry, loads "Logo" and runs
// frames in real time. Typed commands stand in for the device's screen and touch; they are read from
// stdin between frames:
//   click <object path>   taps the active object (NGUI's click path), e.g. click GOTerms1ChkBtnGrp
//   dump [path]           prints the active UI tree (default: UI Root) with label texts, sprite names
//                         and slider/toggle/input values
//   type <path> <text>    sets a text field's (UIInput) value as the keyboard does, e.g. type
//                         NickNamePanel/MainPanel/GOInputBox Wanderer7
//   submit <path>         the return key on a text field (its onSubmit), e.g. submit GOGuildChatInput
//   press <path> <seconds> holds the touch on the object that long, then lets go (the next command
//                         comes after the release)
//   drag <path> <value>   drags a slider to a value from 0 to 1 and lets go (e.g. the lock screen's
//                         SliderGrp/Slider to 1)
//   key <name>            presses a device key for one frame (escape: the back key, which the scene's
//                         GameBase reads in its Update)
//   wait <seconds>        lets that much game time run before the next command
//   quit                  ends the run
// A path starts at a root object ("UI Root/...", "GameManager/...") or anywhere below UI Root (e.g.
// "MainPanel/Container/RBBtnGrp/MenuBtn", "GOTerms1ChkBtnGrp"). A part "Name#n" is the n-th active
// object of that name under its parent, as dump lists them (e.g. "PlanetSelectionItem#2").
//
// dotnet run --project examples/Player [-- --data DIR --url ws://HOST:PORT/api-event-socket --s3 http://HOST:PORT]
// Each setting also comes from the environment: PLAYER_DATA, PLAYER_URL, PLAYER_S3, PLAYER_RESOURCES.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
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
		// Releases due at a time (a held touch or key): run before the commands of that frame.
		static readonly List<KeyValuePair<float, Action>> releases = new List<KeyValuePair<float, Action>>();
		const string Usage = "> commands: click <path> | type <path> <text> | submit <path> | press <path> <seconds> | drag <path> <value> | key <name> | dump [path] | wait <seconds> | quit";

		public static int Main(string[] args)
		{
			Host.Setup(Setting(args, "data", Path.Combine(Path.GetTempPath(), "Player")), Setting(args, "url", "ws://127.0.0.1:8080/api-event-socket"),
				Setting(args, "s3", "http://127.0.0.1:8080"), Setting(args, "resources", null));
			Host.RegisterScenes();
			SceneManager.LoadScene("Logo");

			Console.WriteLine(Usage);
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
			for (int i = 0; i < releases.Count; i++)
				if (Time.realtimeSinceStartup >= releases[i].Key)
				{
					releases[i].Value();
					releases.RemoveAt(i--);
				}
			string line;
			while (Time.realtimeSinceStartup >= waitUntil && commands.TryDequeue(out line))
			{
				line = line.Trim();
				int space = line.IndexOf(' ');
				string cmd = space < 0 ? line : line.Substring(0, space);
				string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
				GameObject go;
				try
				{
					switch (cmd)
					{
						case "":
							break;
						case "click":
							go = Host.FindActive(arg);
							if (go == null)
								Console.WriteLine("> click: no active object '{0}'", arg);
							else
								UICamera.Click(go);
							break;
						case "type":
							// The path ends at the first space where it leads to a text field; the rest is the text.
							UIInput field;
							for (int end = arg.IndexOf(' '); ; end = arg.IndexOf(' ', end + 1))
							{
								go = Host.FindActive(end < 0 ? arg : arg.Substring(0, end));
								field = go != null ? go.GetComponent<UIInput>() : null;
								if (field != null)
									field.value = end < 0 ? "" : arg.Substring(end + 1);
								if (field != null || end < 0)
									break;
							}
							if (field == null)
								Console.WriteLine("> type: no active text field in '{0}'", arg);
							break;
						case "submit":
							go = Host.FindActive(arg);
							if (go == null || go.GetComponent<UIInput>() == null)
								Console.WriteLine("> submit: no active text field '{0}'", arg);
							else
								go.GetComponent<UIInput>().Submit();
							break;
						case "press":
						case "drag":
							int last = arg.LastIndexOf(' ');
							go = last < 0 ? null : Host.FindActive(arg.Substring(0, last));
							float number = last < 0 ? 0f : float.Parse(arg.Substring(last + 1), CultureInfo.InvariantCulture);
							if (go == null || (cmd == "drag" && go.GetComponent<UIProgressBar>() == null))
								Console.WriteLine("> {0}: no active {1} '{2}'", cmd, cmd == "drag" ? "slider" : "object", last < 0 ? arg : arg.Substring(0, last));
							else if (cmd == "drag")
								UICamera.Drag(go, number);
							else
							{
								UICamera.Press(go, true);
								GameObject held = go;
								waitUntil = Time.realtimeSinceStartup + number;
								releases.Add(new KeyValuePair<float, Action>(waitUntil, delegate { UICamera.Press(held, false); }));
							}
							break;
						case "key":
							KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), arg, true);
							Input.keysHeld.Add(key);
							// Held through the next frame only: one back action (GameBase's Update reads it).
							waitUntil = Time.realtimeSinceStartup + Engine.FrameStep / 2;
							releases.Add(new KeyValuePair<float, Action>(waitUntil, delegate { Input.keysHeld.Remove(key); }));
							break;
						case "dump":
							GameObject top = Host.FindActive(arg.Length == 0 ? "UI Root" : arg);
							if (top == null)
								Console.WriteLine("> dump: no active object '{0}'", arg);
							else
								Console.Write(Host.Dump(top));
							break;
						case "wait":
							waitUntil = Time.realtimeSinceStartup + float.Parse(arg, CultureInfo.InvariantCulture);
							break;
						case "quit":
							Application.Quit();
							return;
						default:
							Console.WriteLine(Usage);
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
