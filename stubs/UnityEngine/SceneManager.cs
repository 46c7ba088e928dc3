// Stand-in for the Unity engine (host program): UnityEngine.SceneManagement. Scenes are not files here:
// the host registers, per scene name, a builder that creates the scene's root objects and scripts
// (SceneManager.Register). LoadScene takes effect at the start of the next Engine.Step: every object of the
// old scenes but those given to DontDestroyOnLoad is destroyed, the named scene becomes the active one, and
// its builder runs (the scripts it adds get Awake/OnEnable at once, Start in that same frame).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal string sceneName;

		public string name { get { return sceneName; } }
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static Scene active;
		static string pending;

		public static void Register(string sceneName, Action build)
		{
			builders[sceneName] = build;
		}

		public static Scene GetActiveScene()
		{
			return active;
		}

		public static void LoadScene(string sceneName)
		{
			if (!builders.ContainsKey(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			pending = sceneName;
		}

		// Only the active scene and DontDestroyOnLoad are told apart: moving an object out of
		// DontDestroyOnLoad makes it go with the next scene change.
		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			go.transform.root.gameObject.dontDestroy = false;
		}

		internal static void LoadPending()
		{
			if (pending == null)
				return;
			string sceneName = pending;
			pending = null;
			Engine.DestroyScene();
			active.sceneName = sceneName;
			builders[sceneName]();
		}
	}
}
