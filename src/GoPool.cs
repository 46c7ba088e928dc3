using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Root of the pooled game objects (Global.Manager.Scene.GoPool), kept with the GameManager across
/// scenes. App.Manager.Resource hangs one node per prefab under it.
/// </summary>
public class GoPool : MonoBehaviour
{
	/// <summary>
	/// Seconds a pooled object may lie unused before it is destroyed.
	/// </summary>
	protected const long EXPIRE_SECS = 300L;

	/// <summary>
	/// Destroys the idle (inactive) pooled objects not handed out for EXPIRE_SECS, through
	/// Resource.Release, so their pool forgets them too. GameBase calls this every 30 s.
	/// </summary>
	public void CheckExpireObject()
	{
		long now = Global.Utils.Secs();
		List<GameObject> expired = new List<GameObject>();
		foreach (Transform node in transform)
		{
			foreach (Transform child in node)
			{
				GameObject obj = child.gameObject;
				if (obj.activeSelf)
					continue;

				App.Manager.Resource.ObjectID id = obj.GetComponent<App.Manager.Resource.ObjectID>();
				if (id != null && id.AccessTime + EXPIRE_SECS < now)
					expired.Add(obj);
			}
		}

		for (int i = 0; i < expired.Count; i++)
		{
			Global.Manager.Resource.Release(expired[i], true);
		}
	}
}
