// Stand-in for the Unity engine (host program): the plain components and assets the game holds, sets or
// starts (Camera, AudioSource, AudioClip, Animator, ParticleSystem, MaterialPropertyBlock, Shader, Sprite,
// Texture, TextAsset, Font, LayerMask, UnityException). Nothing is drawn or played: they keep their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		// The first enabled camera tagged "MainCamera" in an active object.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.AllObjects())
					if (go.tag == "MainCamera" && go.activeInHierarchy)
					{
						Camera c = go.GetComponent<Camera>();
						if (c != null && c.enabled)
							return c;
					}
				return null;
			}
		}

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		// Orthographic: the screen spans 2 * orthographicSize world units vertically, centred on the camera.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float unit = 2f * orthographicSize / Screen.height;
			Vector3 p = transform.position;
			return new Vector3(p.x + (position.x - Screen.width * 0.5f) * unit, p.y + (position.y - Screen.height * 0.5f) * unit, p.z + position.z);
		}
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
	}

	public class Animator : Behaviour
	{
		public void Play(string stateName)
		{
		}
	}

	public class ParticleSystem : Component
	{
		public struct MainModule
		{
			public float duration { get { return 0f; } }
		}

		public bool isPlaying { get; private set; }
		public MainModule main { get { return new MainModule(); } }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<int, object> values = new Dictionary<int, object>();

		public void SetFloat(int nameID, float value) { values[nameID] = value; }
		public void SetColor(int nameID, Color value) { values[nameID] = value; }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		public static int PropertyToID(string name)
		{
			int id;
			if (!ids.TryGetValue(name, out id))
			{
				id = ids.Count + 1;
				ids[name] = id;
			}
			return id;
		}
	}

	public class Texture : Object
	{
	}

	public class Sprite : Object
	{
	}

	public class TextAsset : Object
	{
		internal string content = "";

		public string text { get { return content; } }
	}

	public class Font : Object
	{
	}

	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

		public static int NameToLayer(string layerName)
		{
			return Array.IndexOf(names, layerName);
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}
}
