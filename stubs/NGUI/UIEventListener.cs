// Stand-in for NGUI (outside code): UIEventListener, per-object delegates for touch messages. Written
// from the callers: Get(go) adds it on first use; UICamera's messages (OnClick, OnPress) call
// onClick and onPress. onDrag and onDragOver are kept for the callers that set them.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	public VoidDelegate onClick;
	public BoolDelegate onPress;
	public VectorDelegate onDrag;
	public VoidDelegate onDragOver;

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null)
			listener = go.AddComponent<UIEventListener>();
		return listener;
	}

	void OnClick()
	{
		if (onClick != null)
			onClick(gameObject);
	}

	void OnPress(bool isPressed)
	{
		if (onPress != null)
			onPress(gameObject, isPressed);
	}
}
