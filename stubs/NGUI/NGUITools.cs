// Stand-in for NGUI (outside code): NGUITools, helper functions. Written from the callers: AddChild
// copies a prefab under a parent (local position zero, scale one, the parent's layer), FindInParents
// looks up the object's ancestors, PlaySound plays nothing (no sound device) and returns null, and
// FindCameraForLayer answers the main camera (the engine stand-in has no per-layer culling masks).
using UnityEngine;

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)
			return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null)
				return comp;
		}
		return null;
	}

	public static AudioSource PlaySound(AudioClip clip)
	{
		return PlaySound(clip, 1f);
	}

	public static AudioSource PlaySound(AudioClip clip, float volume)
	{
		return null;
	}

	public static Camera FindCameraForLayer(int layer)
	{
		return Camera.main;
	}
}
