using System.Collections.Generic;
using UnityEngine;

namespace App
{
	/// <summary>
	/// An effect object taken from the resource pool: it lives fLifeTime seconds (0 = until ended),
	/// then calls its end event and goes back to the pool. ClearActiveList ends every live effect,
	/// as the stages do when they end.
	/// </summary>
	public class EFXAttachment : MonoBehaviour
	{
		public delegate void OnEFXEnd(GameObject obj);

		protected static List<EFXAttachment> activeList = new List<EFXAttachment>();

		public float fLifeTime;
		public OnEFXEnd OnEndEvent;
		public OnEFXEnd OnCallbackEvent;

		protected float accumTime;

		public static void ClearActiveList()
		{
			var list = new List<EFXAttachment>(activeList);
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] != null) list[i].OnDestroyObject();
			}
			activeList.Clear();
		}

		public void OnInitialize()
		{
			accumTime = 0f;
			OnEndEvent = null;
			OnCallbackEvent = null;
			if (!activeList.Contains(this)) activeList.Add(this);
		}

		public void ResetAccumTime()
		{
			accumTime = 0f;
		}

		void Update()
		{
			if (fLifeTime <= 0f) return;
			accumTime += Time.deltaTime;
			if (accumTime >= fLifeTime) End();
		}

		/// <summary>
		/// Ends the effect: the end and callback events run, then it goes back to the pool.
		/// </summary>
		public void End()
		{
			var onEnd = OnEndEvent;
			var onCallback = OnCallbackEvent;
			OnDestroyObject();
			if (onCallback != null) onCallback(gameObject);
			if (onEnd != null) onEnd(gameObject);
		}

		/// <summary>
		/// Takes the effect away without its events.
		/// </summary>
		public void OnDestroyObject()
		{
			activeList.Remove(this);
			OnEndEvent = null;
			OnCallbackEvent = null;
			if (!Global.Manager.Resource.Release(gameObject)) Destroy(gameObject);
		}
	}
}
