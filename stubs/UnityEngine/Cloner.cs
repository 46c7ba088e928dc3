// Stand-in for the Unity engine (host program): the deep copy behind Object.Instantiate.
// The copy gets a new object per node (name, active state, layer, tag, local pose) and a new component per
// component. Of the game's scripts (and NGUI's) it copies what the engine would serialize: public or
// [SerializeField] instance fields, not [NonSerialized] or readonly, of a serializable type (primitives,
// enums, strings, structs, engine objects and components, [Serializable] classes, arrays and List<> of
// these; not delegates, dictionaries or interfaces), and a field typed object that holds such a value (NGUI's
// EventDelegate.Parameter value, set by a prefab binding). References to objects or components inside the copied
// tree point to their copies, others stay as they are; arrays and List<> get new arrays/lists;
// [Serializable] classes are copied the same way, field by field; a serialized string field left null
// gets "", as Unity's serializer gives it. Properties are not copied (their backing fields are not serialized).
// The engine's own components here copy all their fields. A field that is not serialized gets the copy only
// when it refers into the tree (a prefab binding); otherwise it keeps what the constructor gave it.
// Awake/OnEnable run after the whole copy is built and parented.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static GameObject CloneTree(GameObject source, Transform parent, bool worldPositionStays)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			// Built as an asset (no lifecycle) and joined to the scene at the end.
			GameObject copy = CopyNode(source, map, pairs);
			copy.name = source.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> p in pairs)
				CopyFields(p.Key, p.Value, map, 0);
			Engine.SetAsset(copy, false);
			if (parent != null)
			{
				copy.transform.parentTr = parent;
				parent.children.Add(copy.transform);
				if (parent.go.isAsset)
				{
					Engine.SetAsset(copy, true);
					return copy;
				}
			}
			if (worldPositionStays && parent != null)
			{
				Transform st = source.transform;
				copy.transform.position = st.position;
				copy.transform.rotation = st.rotation;
			}
			Engine.HierarchyActiveChanged(copy, false);
			return copy;
		}

		static GameObject CopyNode(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject copy = new GameObject(source.name, true);
			copy.active = source.active;
			copy.layer = source.layer;
			copy.tag = source.tag;
			map[source] = copy;
			Transform st = source.transform, ct = copy.transform;
			map[st] = ct;
			ct.localPosition = st.localPosition;
			ct.localRotation = st.localRotation;
			ct.localScale = st.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = copy;
				if (c is Behaviour)
					((Behaviour)n).isEnabled = ((Behaviour)c).isEnabled;
				copy.components.Add(n);
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform child in st.children)
			{
				GameObject cc = CopyNode(child.go, map, pairs);
				cc.transform.parentTr = ct;
				ct.children.Add(cc.transform);
			}
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object))
					break;
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsLiteral)
						continue;
					object v = f.GetValue(from);
					if (v == null && f.FieldType == typeof(string) && Serialized(f))
						v = "";   // as Unity gives a serialized string field the prefab leaves unset
					Type vt = f.FieldType == typeof(object) && v != null ? v.GetType() : f.FieldType;
					if (engine || (Serialized(f) && Serializable(vt, true)))
						f.SetValue(to, Copy(v, map, depth));
					else if (v is Object && map.ContainsKey((Object)v))
						f.SetValue(to, map[(Object)v]);   // a reference into the tree that a prefab file bound
				}
			}
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsNotSerialized)
				return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		// What the engine serializes: primitives, enums, strings, structs, engine objects and components,
		// [Serializable] classes, and (one level) arrays and List<> of these.
		static bool Serializable(Type t, bool container)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface)
				return false;
			if (container && t.IsArray && t.GetArrayRank() == 1)
				return Serializable(t.GetElementType(), false);
			if (container && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return Serializable(t.GetGenericArguments()[0], false);
			if (t.IsGenericType)
				return false;
			if (t.IsValueType)
				return t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false);
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsArray;
		}

		static object Copy(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null)
				return null;
			Object o = v as Object;
			if (o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type vt = v.GetType();
			if (vt.IsValueType || v is string || v is Delegate)
				return v;
			if (vt.IsArray)
			{
				Array src = (Array)v;
				Array dst = Array.CreateInstance(vt.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++)
					dst.SetValue(Copy(src.GetValue(i), map, depth), i);
				return dst;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList dst = (IList)Activator.CreateInstance(vt);
				foreach (object item in (IList)v)
					dst.Add(Copy(item, map, depth));
				return dst;
			}
			if (vt.IsDefined(typeof(SerializableAttribute), false) && depth < 10)
			{
				object n = Activator.CreateInstance(vt, true);
				CopyFields(v, n, map, depth + 1);
				return n;
			}
			return v;
		}

		sealed class ReferenceComparer : IEqualityComparer<Object>
		{
			public static readonly ReferenceComparer Instance = new ReferenceComparer();
			public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(Object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
		}
	}
}
