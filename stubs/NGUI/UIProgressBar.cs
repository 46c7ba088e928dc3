// Stand-in for NGUI (outside code): UIProgressBar, a 0..1 bar. Written from the callers: value is
// clamped to 0..1 and a change runs onChange (from code too, as the callers expect); Set(v, false)
// changes it quietly. There is no foreground to redraw, so ForceUpdate has nothing to do.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set { Set(value, true); }
	}

	public void Set(float val, bool notify)
	{
		val = Mathf.Clamp01(val);
		if (mValue == val)
			return;
		mValue = val;
		if (notify)
			EventDelegate.Execute(onChange);
	}

	public void ForceUpdate()
	{
	}
}
