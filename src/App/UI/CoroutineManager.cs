using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.UI
{
	/// <summary>
	/// Runs the panels' timer coroutines by name on the UI root, so they outlive the panel that
	/// started them and can be stopped by name. Panel.LoadScene stops them all.
	/// </summary>
	public class CoroutineManager : MonoBehaviour
	{
		protected Dictionary<string, IEnumerator> routines = new Dictionary<string, IEnumerator>();

		/// <summary>
		/// A key already running is stopped first, so one key runs one coroutine.
		/// </summary>
		public void Add(string key, IEnumerator routine)
		{
			Del(key);
			routines[key] = routine;
			StartCoroutine(routine);
		}

		public void Del(string key)
		{
			IEnumerator routine;
			if (!routines.TryGetValue(key, out routine))
				return;

			StopCoroutine(routine);
			routines.Remove(key);
		}

		public void AllClear()
		{
			foreach (IEnumerator routine in routines.Values)
			{
				StopCoroutine(routine);
			}
			routines.Clear();
		}
	}
}
