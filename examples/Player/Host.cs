// The start (host program): the reusable part of the host, shared by Program.Main and the tests
// (tests/Game.Tests/GameHost.cs): the device folder and server addresses, the scene registry, and
// finding and printing the objects on the screen.
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
	public static class Host
	{
		/// <summary>The device folder, the prefab folder (null: src/Resources found above) and the server addresses.</summary>
		public static void Setup(string dataDir, string url, string s3, string resourcesRoot)
		{
			Application.persistentDataPath = dataDir;
			Directory.CreateDirectory(dataDir);
			Engine.ResourcesRoot = resourcesRoot ?? FindResources();
			Global.Info.URL = url;
			Global.Info.S3 = s3;
		}

		// Each scene's root objects: the Logo scene's GameManager and AppMain, the other scenes'
		// GameBase controller; every scene has its Main Camera.
		public static void RegisterScenes()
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

		/// <summary>A Sound table key for the scenes' music (the clips are blank here).</summary>
		const int StageBgm = 10000;

		static void Scene<T>(string name) where T : GameBase
		{
			SceneManager.Register(name, delegate
			{
				MainCamera();
				// The scene's background music (GameBase.Sound; the game's stage modes and the
				// helper's dance turn its volume down and up).
				new GameObject(name).AddComponent<T>().Sound = StageBgm;
			});
		}

		static void MainCamera()
		{
			GameObject cam = new GameObject("Main Camera");
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
		}

		/// <summary>
		/// An active object by path: "UI Root/..." or a root object's name first, else the first
		/// active object under UI Root that the path leads to (panels made in the Logo scene have
		/// no name: the game's pool gives them none there). A part "Name#n" is the n-th active child
		/// of that name (grids name all their items alike); a plain part is the first of that name.
		/// </summary>
		public static GameObject FindActive(string path)
		{
			string[] parts = path.Split(new char[] { '/' }, 2);
			GameObject ui = Time.frameCount > 0 ? Global.Manager.UI.Panel.UIRoot : null;
			GameObject root = parts[0] == "UI Root" ? ui : GameObject.Find(parts[0]);
			Transform t = null;
			if (root != null)
				t = parts.Length == 1 ? root.transform : Walk(root.transform, parts[1]);
			if (t == null && ui != null)
				t = FindBelow(ui.transform, path);
			return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
		}

		static Transform FindBelow(Transform parent, string path)
		{
			Transform t = Walk(parent, path);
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

		static Transform Walk(Transform t, string path)
		{
			foreach (string part in path.Split('/'))
			{
				int hash = part.LastIndexOf('#');
				int n;
				if (hash <= 0 || !int.TryParse(part.Substring(hash + 1), out n))
					t = t.Find(part);
				else
				{
					string name = part.Substring(0, hash);
					Transform nth = null;
					foreach (Transform child in t)
						if (child.name == name && child.gameObject.activeSelf && --n == 0)
						{
							nth = child;
							break;
						}
					t = nth;
				}
				if (t == null)
					return null;
			}
			return t;
		}

		/// <summary>The active tree under go with label texts, sprite names and slider/toggle/input values.</summary>
		public static string Dump(GameObject go)
		{
			return Dump(go, new StringBuilder(), 0).ToString();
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

		/// <summary>src/Resources above the working folder or the program's folder.</summary>
		public static string FindResources()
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
