// Stand-in for DOTween (tween library), DG.Tweening: DOVirtual.DelayedCall runs its callback once the
// delay has passed, and the Transform shortcuts DOScale / DOMoveX move their value there over the
// duration, then run OnComplete; DOKill stops a target's tweens. Everything runs in the engine's
// frame loop, on a hidden DontDestroyOnLoad MonoBehaviour, one coroutine per tween.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public class Tween
	{
		internal object target;
		internal Coroutine routine;
		internal TweenCallback onComplete;

		public Tween OnComplete(TweenCallback action)
		{
			onComplete = action;
			return this;
		}
	}

	public static class DOVirtual
	{
		private static DelayedCallRunner runner;
		internal static readonly List<Tween> active = new List<Tween>();

		/// <summary>
		/// The stub ignores ignoreTimeScale and counts scaled Time.deltaTime, whereas DOTween with
		/// true counts unscaled time.
		/// </summary>
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			Tween tween = new Tween();
			tween.onComplete = callback;
			return Start(tween, null, delay, null);
		}

		internal static Tween Start(Tween tween, object target, float duration, Action<float> step)
		{
			if (runner == null)
			{
				GameObject go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<DelayedCallRunner>();
			}
			tween.target = target;
			active.Add(tween);
			tween.routine = runner.StartCoroutine(Run(tween, duration, step));
			return tween;
		}

		internal static void Kill(object target)
		{
			foreach (Tween tween in active.ToArray())
			{
				if (tween.target != target) continue;
				active.Remove(tween);
				runner.StopCoroutine(tween.routine);
			}
		}

		private static IEnumerator Run(Tween tween, float duration, Action<float> step)
		{
			float time = 0f;
			while (time < duration)
			{
				yield return null;
				time += Time.deltaTime;
				if (step != null) step(Mathf.Clamp01(time / duration));
			}
			if (step != null) step(1f);
			active.Remove(tween);
			if (tween.onComplete != null) tween.onComplete();
		}
	}

	public static class ShortcutExtensions
	{
		public static Tween DOScale(this Transform transform, float endValue, float duration)
		{
			Vector3 from = transform.localScale;
			Vector3 to = Vector3.one * endValue;
			return DOVirtual.Start(new Tween(), transform, duration, t => transform.localScale = Vector3.Lerp(from, to, t));
		}

		public static Tween DOMoveX(this Transform transform, float endValue, float duration)
		{
			float from = transform.position.x;
			return DOVirtual.Start(new Tween(), transform, duration, t =>
			{
				Vector3 p = transform.position;
				transform.position = new Vector3(Mathf.Lerp(from, endValue, t), p.y, p.z);
			});
		}

		/// <summary>
		/// The stub ignores complete and only stops the tweens, whereas DOTween with true first
		/// completes them, setting the end value and calling OnComplete.
		/// </summary>
		public static void DOKill(this Transform transform, bool complete = false)
		{
			DOVirtual.Kill(transform);
		}
	}

	public class DelayedCallRunner : MonoBehaviour
	{
	}
}
