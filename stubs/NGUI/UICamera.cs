// Stand-in for NGUI (outside code): UICamera, the touch dispatcher. Written from the callers' handlers.
// The host's entry for a touch on an object:
//   UICamera.Click(go)         a tap: OnPress(true), OnPress(false), then OnClick
//   UICamera.Press(go, bool)   touch down / up only (hold buttons)
//   UICamera.Drag(go, value)   a drag along a slider: OnPress(true), the slider's value follows the
//                              finger to value (no layout to measure), OnDragEnd, OnPress(false)
// Each message goes, as NGUI's message path does, to every enabled MonoBehaviour on that object that
// has a method of that name (UIEventListener, UIButton, UIEventTrigger, UIToggle and the game's own
// scripts). Nothing happens when the object is missing or inactive in the hierarchy, or its collider
// is off, or its UIButton is disabled (NGUI's touch does not reach it then).
using System;
using System.Reflection;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static void Click(GameObject go)
	{
		Press(go, true);
		Press(go, false);
		Notify(go, "OnClick", null);
	}

	public static void Press(GameObject go, bool pressed)
	{
		Notify(go, "OnPress", pressed);
	}

	public static void Drag(GameObject go, float value)
	{
		if (!Touchable(go))
			return;
		Press(go, true);
		go.GetComponent<UIProgressBar>().value = value;
		Notify(go, "OnDragEnd", null);
		Press(go, false);
	}

	// A touch lands only on an active object whose collider (if any) is on and whose button (if any) is
	// enabled.
	static bool Touchable(GameObject go)
	{
		if (go == null || !go.activeInHierarchy)
			return false;
		Collider col = go.GetComponent<Collider>();
		if (col != null && !col.enabled)
			return false;
		UIButton button = go.GetComponent<UIButton>();
		return button == null || button.isEnabled;
	}

	static void Notify(GameObject go, string funcName, object arg)
	{
		if (!Touchable(go))
			return;
		object[] args = arg == null ? new object[0] : new object[] { arg };
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
		{
			if (mb == null || !mb.enabled || !Touchable(go))
				continue;
			MethodInfo method = null;
			for (Type t = mb.GetType(); t != null && method == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == funcName && m.GetParameters().Length == args.Length)
						method = m;
			}
			if (method != null)
				method.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
		}
	}
}
