// Stand-in for the Unity engine (host program): the frame loop. The engine itself is not rebuilt; this
// class is the part of it that a host program (examples/Player, the tests) drives.
//
// Host use:
//   Application.persistentDataPath = "<folder>";       // PlayerPrefs file and the game's own files
//   Engine.ResourcesRoot = "<repo>/src/Resources";     // prefab files (see Resources.cs)
//   SceneManager.Register("Logo", () => { new GameObject("GameManager").AddComponent<GameManager>(); });
//   SceneManager.LoadScene("Logo");
//   while (Engine.Running) Engine.Step();              // or Step() a given number of times
//
// Step() runs one frame, in this order:
//   1. a scene asked for by SceneManager.LoadScene: the objects of the old scene (all but those given to
//      DontDestroyOnLoad) are destroyed, then the scene's registered builder makes the new root objects
//   2. time advances by FrameStep seconds (Time.deltaTime = FrameStep * Time.timeScale; realtimeSinceStartup
//      by FrameStep)
//   3. Start (also `IEnumerator Start`, run as a coroutine) of every enabled script not yet started
//   4. FixedUpdate as many times as the fixed time step (0.02 s) fits into the elapsed time
//   5. due Invoke / InvokeRepeating calls
//   6. Update, then the coroutines waiting on null, WaitForSeconds, WaitForFixedUpdate, WWW or another
//      Coroutine, then LateUpdate, then the coroutines waiting on WaitForEndOfFrame
//   7. the objects given to Destroy (OnDisable, OnDestroy, then gone)
//   8. with RealTime set, sleeps until FrameStep of wall-clock time has passed since the last frame
// Awake and OnEnable run at once when a script is added to an active object or its object becomes active
// (AddComponent, SetActive, Instantiate, SetParent); OnDisable when it goes inactive or is disabled.
// A message is found by name on the script's class or its base classes, public or not, and a throwing
// message is logged (Debug.LogException) the way the engine does, without stopping the frame.
// Camera.main is the enabled Camera on an active object tagged "MainCamera" (the host's scene builder makes it).
// Input (Application.cs) is set by the host; a button press or release counts for the next Step only.
// Without RealTime a WWW request completes inside its constructor (WWW.cs), so the fast loop never runs
// ahead of the network.
// Application.Quit calls OnApplicationQuit on every script and sets Running to false.
// Pause(bool) stands in for the device sending the app to the background (OnApplicationPause).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		public static float FrameStep = 1f / 30f;
		public static bool RealTime;
		public static string ResourcesRoot = "Resources";
		public static bool Running = true;

		const float FixedStep = 0.02f;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static float fixedTime;
		static double lastFrameWall;

		class InvokeEntry
		{
			public MonoBehaviour target;
			public string method;
			public float time;
			public float repeat;
		}

		public static void Step()
		{
			SceneManager.LoadPending();

			Time.frameCount++;
			Time.realtimeSinceStartup += FrameStep;
			Time.deltaTime = FrameStep * Time.timeScale;
			Time.time += Time.deltaTime;

			RunStarts();

			while (fixedTime + FixedStep <= Time.time)
			{
				fixedTime += FixedStep;
				CallAll("FixedUpdate");
			}

			RunInvokes();
			CallAll("Update");
			RunCoroutines(false);
			CallAll("LateUpdate");
			RunCoroutines(true);
			RunDestroyQueue();
			Input.EndFrame();

			if (RealTime)
			{
				double wait = lastFrameWall + FrameStep - clock.Elapsed.TotalSeconds;
				if (wait > 0)
					System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
			lastFrameWall = clock.Elapsed.TotalSeconds;
		}

		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed)
					Call(mb, "OnApplicationPause", paused);
		}

		internal static void Quit()
		{
			if (!Running)
				return;
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed)
					Call(mb, "OnApplicationQuit", null);
			Running = false;
		}

		// ---- objects and lifecycle

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		internal static GameObject[] AllObjects()
		{
			return objects.ToArray();
		}

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && c.go.activeInHierarchy)
				Activate(mb);
		}

		// An asset tree put under a scene object (or the other way) joins or leaves the scene.
		internal static void SetAsset(GameObject go, bool asset)
		{
			foreach (GameObject g in Subtree(go, true))
			{
				if (g.isAsset == asset)
					continue;
				g.isAsset = asset;
				if (asset)
					objects.Remove(g);
				else
					Register(g);
			}
		}

		static void Activate(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				behaviours.Add(mb);
				Call(mb, "Awake", null);
				if (mb.destroyed || !mb.go.activeInHierarchy)
					return;
			}
			if (mb.isEnabled)
				Enable(mb);
		}

		static void Enable(MonoBehaviour mb)
		{
			if (mb.onEnableCalled)
				return;
			mb.onEnableCalled = true;
			Call(mb, "OnEnable", null);
			if (!mb.started && !mb.startQueued)
			{
				mb.startQueued = true;
				startQueue.Add(mb);
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (!mb.onEnableCalled)
				return;
			mb.onEnableCalled = false;
			Call(mb, "OnDisable", null);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.awoken || mb.destroyed || !mb.go.activeInHierarchy)
				return;
			if (mb.isEnabled)
				Enable(mb);
			else
				Disable(mb);
		}

		internal static void HierarchyActiveChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (was == now)
				return;
			foreach (GameObject g in Subtree(go, false))
			{
				foreach (Component c in g.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.destroyed)
						continue;
					if (now)
					{
						if (g.activeInHierarchy)
							Activate(mb);
					}
					else if (mb.awoken)
					{
						Disable(mb);
						StopCoroutines(mb, null, null, null);
					}
				}
			}
		}

		// The object and its descendants, parents first; with all = false, skipping inactive branches below go.
		static List<GameObject> Subtree(GameObject go, bool all)
		{
			List<GameObject> list = new List<GameObject>();
			AddSubtree(go, all, list, true);
			return list;
		}

		static void AddSubtree(GameObject go, bool all, List<GameObject> list, bool top)
		{
			if (!top && !all && !go.active)
				return;
			list.Add(go);
			foreach (Transform c in go.transform.children)
				AddSubtree(c.go, all, list, false);
		}

		static void RunStarts()
		{
			while (startQueue.Count > 0)
			{
				MonoBehaviour[] batch = startQueue.ToArray();
				startQueue.Clear();
				foreach (MonoBehaviour mb in batch)
				{
					mb.startQueued = false;
					if (mb.destroyed || mb.started || !mb.isEnabled || !mb.go.activeInHierarchy)
						continue;
					mb.started = true;
					object r = Call(mb, "Start", null);
					if (r is IEnumerator)
						StartCoroutine(mb, (IEnumerator)r, "Start");
				}
			}
		}

		static void CallAll(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && !mb.destroyed && mb.isEnabled && mb.go.activeInHierarchy)
					Call(mb, message, null);
		}

		// ---- destroy

		internal static void QueueDestroy(Object obj, float delay)
		{
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void RunDestroyQueue()
		{
			for (int guard = 0; guard < 100; guard++)
			{
				List<Object> due = new List<Object>();
				for (int i = destroyQueue.Count - 1; i >= 0; i--)
					if (destroyQueue[i].Value <= Time.time)
					{
						due.Insert(0, destroyQueue[i].Key);
						destroyQueue.RemoveAt(i);
					}
				if (due.Count == 0)
					return;
				foreach (Object o in due)
					DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				List<GameObject> tree = Subtree(go, true);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour && !c.destroyed)
							Disable((MonoBehaviour)c);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray())
						DestroyComponent(c, false);
				if (go.transform.parentTr != null)
					go.transform.parentTr.children.Remove(go.transform);
				go.transform.parentTr = null;
				foreach (GameObject g in tree)
				{
					g.destroyed = true;
					objects.Remove(g);
				}
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				if (comp is Transform)
				{
					Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
					return;
				}
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
					Disable(mb);
				DestroyComponent(comp, true);
				return;
			}
			obj.destroyed = true;
		}

		static void DestroyComponent(Component c, bool remove)
		{
			if (c.destroyed)
				return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				if (mb.awoken)
					Call(mb, "OnDestroy", null);
				StopCoroutines(mb, null, null, null);
				CancelInvoke(mb, null);
				behaviours.Remove(mb);
			}
			c.destroyed = true;
			if (remove)
				c.go.components.Remove(c);
		}

		internal static void DestroyScene()
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parentTr == null && !go.dontDestroy)
					DestroyNow(go);
		}

		// ---- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (!owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.owner = owner;
			co.routine = routine;
			co.methodName = methodName;
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		// Runs the coroutine until its next wait.
		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co.done)
					return;
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0)
						Finish(co);
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator)
				{
					co.stack.Push((IEnumerator)y);
					continue;
				}
				co.waitingOn = y;
				co.yieldFrame = Time.frameCount;
				if (y is WaitForSeconds)
					co.resumeTime = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			coroutines.Remove(co);
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object y = co.waitingOn;
			if (y is WaitForEndOfFrame)
				return endOfFrame;
			if (endOfFrame || Time.frameCount <= co.yieldFrame)
				return false;
			if (y is WaitForSeconds)
				return Time.time >= co.resumeTime;
			if (y is Coroutine)
				return ((Coroutine)y).done;
			if (y is WWW)
				return ((WWW)y).isDone;
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done)
					continue;
				if (co.owner.destroyed || !co.owner.go.activeInHierarchy)
				{
					Finish(co);
					continue;
				}
				if (Ready(co, endOfFrame))
					Advance(co);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, Coroutine co, IEnumerator routine, string methodName)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.owner != owner)
					continue;
				if (co != null && c != co)
					continue;
				if (routine != null && c.routine != routine)
					continue;
				if (methodName != null && c.methodName != methodName)
					continue;
				Finish(c);
			}
		}

		// ---- Invoke

		internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
		{
			InvokeEntry e = new InvokeEntry();
			e.target = target;
			e.method = method;
			e.time = Time.time + delay;
			e.repeat = repeat;
			invokes.Add(e);
		}

		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			invokes.RemoveAll(e => e.target == target && (method == null || e.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			return invokes.Exists(e => e.target == target && e.method == method);
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (!invokes.Contains(e) || e.time > Time.time)
					continue;
				if (e.target.destroyed)
				{
					invokes.Remove(e);
					continue;
				}
				if (e.repeat > 0f)
					e.time += e.repeat;
				else
					invokes.Remove(e);
				CallByName(e.target, e.method, null, false);
			}
		}

		// ---- messages by reflection

		static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			Dictionary<string, MethodInfo> byName;
			if (!methodCache.TryGetValue(type, out byName))
			{
				byName = new Dictionary<string, MethodInfo>();
				methodCache[type] = byName;
			}
			string key = withArg ? name + "/1" : name;
			MethodInfo found;
			if (byName.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == (withArg ? 1 : 0))
					{
						found = m;
						break;
					}
				if (found != null)
					break;
			}
			byName[key] = found;
			return found;
		}

		// Calls a message if the script has it; with arg == null the parameterless form, else the one-argument form.
		static object Call(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, arg != null);
			if (m == null)
				return null;
			try
			{
				return m.Invoke(mb, arg != null ? new object[] { arg } : null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static bool HasMethod(MonoBehaviour mb, string name, bool withArg)
		{
			return FindMethod(mb.GetType(), name, withArg) != null;
		}

		internal static object CallByName(MonoBehaviour mb, string name, object arg, bool withArg)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, withArg);
			if (m == null)
			{
				Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
				return null;
			}
			try
			{
				return m.Invoke(mb, withArg ? new object[] { arg } : null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}
	}
}
