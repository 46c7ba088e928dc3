// Stand-in for the Unity engine (host program): MonoBehaviour, the base of the game's scripts.
// Its messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy,
// OnApplicationPause, OnApplicationQuit) are found by name and called by Engine (Engine.cs).
using System;
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal bool startQueued;
		internal bool onEnableCalled;

		public static void print(object message)
		{
			Debug.Log(message);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		// The one-parameter method named so when there is one and a value is given, else the parameterless
		// one; without such a method (logged by CallByName) nothing starts.
		public Coroutine StartCoroutine(string methodName, object value)
		{
			bool withArg = value != null && Engine.HasMethod(this, methodName, true);
			IEnumerator r = Engine.CallByName(this, methodName, value, withArg) as IEnumerator;
			return r != null ? Engine.StartCoroutine(this, r, methodName) : null;
		}

		public void StopCoroutine(Coroutine routine)
		{
			Engine.StopCoroutines(this, routine, null, null);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Engine.StopCoroutines(this, null, routine, null);
		}

		public void StopCoroutine(string methodName)
		{
			Engine.StopCoroutines(this, null, null, methodName);
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this, null, null, null);
		}

		public void Invoke(string methodName, float time)
		{
			Engine.AddInvoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			Engine.CancelInvoke(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			Engine.CancelInvoke(this, methodName);
		}

		public bool IsInvoking(string methodName)
		{
			return Engine.IsInvoking(this, methodName);
		}
	}
}
