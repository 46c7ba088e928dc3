// Stand-in for NGUI (outside code): SpringPanel, glides a clipped panel to a position. Written from the
// callers: Begin adds or reuses it on the panel's object; each frame moves the object toward the
// target by `strength` and shifts the panel's clipOffset the other way, so the view follows.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public float strength = 10f;

	Vector3 mTarget;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null)
			sp = go.AddComponent<SpringPanel>();
		sp.mTarget = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, mTarget, Mathf.Clamp01(strength * Time.deltaTime));
		if ((after - mTarget).sqrMagnitude < 0.01f)
		{
			after = mTarget;
			enabled = false;
		}
		transform.localPosition = after;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			Vector3 moved = after - before;
			panel.clipOffset = new Vector2(panel.clipOffset.x - moved.x, panel.clipOffset.y - moved.y);
		}
	}
}
