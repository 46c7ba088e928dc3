// Stand-in for the Unity engine (host program): GameObject, a named node holding a Transform and components.
// Active state, component lifecycle calls and scene membership are run by Engine (Engine.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool dontDestroy;
		// A prefab loaded by Resources: not in any scene, never receives lifecycle calls.
		internal bool isAsset;
		Transform tr;

		/// <summary>
		/// Any int is kept here; Unity requires a layer from 0 to 31.
		/// </summary>
		public int layer;
		/// <summary>
		/// Any string is accepted here; Unity throws when the tag is not defined in the project.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			Init(name, false);
		}

		public GameObject(string name, params Type[] components)
		{
			Init(name, false);
			foreach (Type t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool asset)
		{
			Init(name, asset);
		}

		void Init(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			tr = new Transform();
			tr.go = this;
			components.Add(tr);
			if (!asset)
				Engine.Register(this);
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get
			{
				if (isAsset)
					return false;
				for (Transform t = tr; t != null; t = t.parent)
					if (!t.go.active)
						return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			CheckAlive();
			if (active == value)
				return;
			bool was = activeInHierarchy;
			active = value;
			Engine.HierarchyActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.go = this;
			components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>()
		{
			CheckAlive();
			foreach (Component c in components)
				if (c is T && !c.destroyed)
					return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed)
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			Collect(list, false);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool first)
		{
			foreach (Component c in components)
				if (c is T && !c.destroyed)
				{
					list.Add((T)(object)c);
					if (first)
						return;
				}
		}

		void CollectInChildren<T>(List<T> list, bool includeInactive, bool first)
		{
			if (!includeInactive && !activeInHierarchy && !isAsset)
				return;
			Collect(list, first);
			if (first && list.Count > 0)
				return;
			foreach (Transform child in tr.children)
			{
				child.go.CollectInChildren(list, includeInactive, first);
				if (first && list.Count > 0)
					return;
			}
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectInChildren(list, includeInactive, true);
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectInChildren(list, includeInactive, false);
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = tr; t != null; t = t.parent)
			{
				if (!t.go.activeInHierarchy && !isAsset)
					continue;
				T c = t.go.GetComponent<T>();
				if (c != null)
					return c;
			}
			return default(T);
		}

		// Finds an active object by name.
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.AllObjects())
				if (go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}

		internal int IndexOfComponent(Component c)
		{
			return components.IndexOf(c);
		}

		internal Component GetComponentAt(int index)
		{
			return components[index];
		}
	}
}
