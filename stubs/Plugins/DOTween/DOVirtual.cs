// Stand-in for DOTween (tween library), DG.Tweening: DOVirtual.DelayedCall, which runs its callback
// once the delay has passed in the engine's frame loop (a hidden, DontDestroyOnLoad MonoBehaviour
// runs each call as a coroutine).
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public static class DOVirtual
	{
		private static DelayedCallRunner runner;

		public static void DelayedCall(float delay, TweenCallback callback)
		{
			if (runner == null)
			{
				GameObject go = new GameObject("[DOTween]");
				Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<DelayedCallRunner>();
			}
			runner.StartCoroutine(Run(delay, callback));
		}

		private static IEnumerator Run(float delay, TweenCallback callback)
		{
			yield return new WaitForSeconds(delay);
			callback();
		}
	}

	public class DelayedCallRunner : MonoBehaviour
	{
	}
}
