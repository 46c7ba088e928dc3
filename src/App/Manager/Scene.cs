/*
 * Singleton holding the current scene name and the root objects used as parents for pooled, local
 * and UI instances. Until a scene has been recorded, only Logo is accepted, and any other name
 * loads Logo instead.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace App.Manager
{
	public class Scene : Core.Utils.Singleton<Scene>
	{
		protected string now = string.Empty;

		public GameObject GoPool;
		public GameObject GoLocal;
		public GameObject UiPool;

		public string Now { get { return now; } }
		public bool SetNow(string name)
		{
			// Before the first scene is recorded, a name other than Logo loads Logo, leaves now
			// unchanged and returns false.
			if (now == string.Empty && name != "Logo")
			{
				SceneManager.LoadScene("Logo");
				return false;
			}
			now = name;
			return true;
		}

		public SceneLoader Time { get; set; }
		/// <summary>
		/// Forwards to Time, which must be assigned before this is read.
		/// </summary>
		public float deltaTime { get { return Time.deltaTime; } }
	}
}
