using System.Collections.Generic;
using UnityEngine;

namespace Core.Utils
{
	/// <summary>
	/// Reuses copies of a prefab: Despawn hides a copy, Spawn hands it out again before making a
	/// new one. An object that did not come from Spawn is destroyed by Despawn.
	/// </summary>
	public static class SimplePool
	{
		private static readonly Dictionary<GameObject, Stack<GameObject>> free = new Dictionary<GameObject, Stack<GameObject>>();
		private static readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

		public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
		{
			GameObject go = null;
			Stack<GameObject> stack;
			if (free.TryGetValue(prefab, out stack))
			{
				// Copies destroyed with their parent since they were despawned are skipped.
				while (go == null && stack.Count > 0)
					go = stack.Pop();
			}

			if (go == null)
			{
				go = Object.Instantiate(prefab, position, rotation);
				prefabOf[go] = prefab;
			}
			else
			{
				go.transform.position = position;
				go.transform.rotation = rotation;
			}
			go.SetActive(true);
			return go;
		}

		public static void Despawn(GameObject go)
		{
			GameObject prefab;
			if (!prefabOf.TryGetValue(go, out prefab))
			{
				Object.Destroy(go);
				return;
			}

			go.SetActive(false);
			Stack<GameObject> stack;
			if (!free.TryGetValue(prefab, out stack))
			{
				stack = new Stack<GameObject>();
				free[prefab] = stack;
			}
			stack.Push(go);
		}
	}
}
