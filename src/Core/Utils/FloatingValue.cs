using System.Collections;
using UnityEngine;

namespace Core.Utils
{
	/// <summary>
	/// A damage number (or "Miss") over a unit: it rises for its time, then leaves the unit's list
	/// and goes back to the resource pool. The text is shown by the UILabel in the object.
	/// </summary>
	public class FloatingValue : MonoBehaviour
	{
		/// <summary>
		/// Rise per second, in the parent's units.
		/// </summary>
		private const float RISE = 1f;

		public void DisplayValue(string text, Color color, int fontSize, float time, FloatingValueList list)
		{
			UILabel label = GetComponentInChildren<UILabel>();
			label.text = text;
			label.color = color;
			label.fontSize = fontSize;
			StopAllCoroutines();
			StartCoroutine(Rise(time, list));
		}

		private IEnumerator Rise(float time, FloatingValueList list)
		{
			Vector3 start = transform.localPosition;
			float passed = 0f;
			while (passed < time)
			{
				yield return null;
				passed += Time.deltaTime;
				transform.localPosition = start + new Vector3(0f, RISE * passed, 0f);
			}
			list.Remove(gameObject);
			Global.Manager.Resource.Release(gameObject);
		}
	}
}
