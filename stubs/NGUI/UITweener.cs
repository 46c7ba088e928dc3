// Stand-in for NGUI (outside code): UITweener, the base of the Tween* components. Written from the
// callers: PlayForward/PlayReverse enable it, and the frame loop's Update moves its factor over
// `duration` seconds (after `delay`), applies the value, and at the end disables it and runs onFinished.
// ResetToBeginning puts the value back at the start of the current direction.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public float delay;
	public float duration = 1f;
	public int tweenGroup;

	bool mStarted;
	float mWait;
	float mFactor;
	bool mForward = true;

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	void Play(bool forward)
	{
		mForward = forward;
		enabled = true;
	}

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mForward ? 0f : 1f;
		OnUpdate(mFactor, false);
	}

	public void AddOnFinished(EventDelegate.Callback del)
	{
		EventDelegate.Add(onFinished, del);
	}

	public void AddOnFinished(EventDelegate del)
	{
		EventDelegate.Add(onFinished, del);
	}

	public void RemoveOnFinished(EventDelegate del)
	{
		onFinished.Remove(del);
	}

	void Update()
	{
		if (!mStarted)
		{
			mStarted = true;
			mWait = delay;
		}
		if (mWait > 0f)
		{
			mWait -= Time.deltaTime;
			return;
		}
		float step = duration > 0f ? Time.deltaTime / duration : 1f;
		mFactor = Mathf.Clamp01(mFactor + (mForward ? step : -step));
		bool finished = mForward ? mFactor >= 1f : mFactor <= 0f;
		OnUpdate(mFactor, finished);
		if (finished)
		{
			// Disabled first, so a handler may start the tween again.
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}
