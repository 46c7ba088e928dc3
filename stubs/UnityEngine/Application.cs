// Stand-in for the Unity engine (host program): Application, PlayerPrefs, SystemInfo, Screen and Input.
// The host sets persistentDataPath (PlayerPrefs are kept there in PlayerPrefs.json), the language, the
// screen size and the input state; SystemInfo answers as one fixed stand-in device (the host may give
// it another deviceUniqueIdentifier to be a second device).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum SystemLanguage
	{
		Chinese,
		English,
		Japanese,
		Korean,
		ChineseTraditional
	}

	public enum DeviceType
	{
		Handheld
	}

	public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		internal static void Report(string condition, string stackTrace, LogType type)
		{
			LogCallback cb = logMessageReceived;
			if (cb != null)
				cb(condition, stackTrace, type);
		}

		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin");
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static int targetFrameRate = -1;

		public static void Quit()
		{
			Engine.Quit();
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		// No advertising id on this device: answers at once with an empty id and tracking off.
		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
		{
			delegateMethod("", false, "advertising id not supported");
			return false;
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
					{
						LitJson.JsonData data = LitJson.JsonMapper.ToObject(File.ReadAllText(FilePath));
						foreach (string key in data.Keys)
							values[key] = (string)data[key];
					}
				}
				return values;
			}
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			string s;
			int v;
			return Values.TryGetValue(key, out s) && int.TryParse(s, out v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value.ToString();
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			string s;
			return Values.TryGetValue(key, out s) ? s : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, LitJson.JsonMapper.ToJson(Values));
		}
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier = "standin-device-0001";
		public static string deviceModel { get { return "Stand-in Device"; } }
		public static string deviceName { get { return "standin"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string operatingSystem { get { return "Stand-in OS 1.0"; } }
		public static int systemMemorySize { get { return 4096; } }
		public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static int graphicsShaderLevel { get { return 50; } }
		public static float batteryLevel { get { return 1f; } }
	}

	public static class Screen
	{
		public static int width = 720;
		public static int height = 1280;
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	// Input state as the host sets it before a frame: the mouse position and held keys stay until the host
	// changes them; the buttons pressed or released count for the next Engine.Step only.
	public static class Input
	{
		public static Vector3 mousePosition;
		public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
		public static readonly HashSet<int> mouseButtonsDown = new HashSet<int>();
		public static readonly HashSet<int> mouseButtonsUp = new HashSet<int>();

		public static bool GetKey(KeyCode key)
		{
			return keysHeld.Contains(key);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return mouseButtonsDown.Contains(button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return mouseButtonsUp.Contains(button);
		}

		internal static void EndFrame()
		{
			mouseButtonsDown.Clear();
			mouseButtonsUp.Clear();
		}
	}
}
