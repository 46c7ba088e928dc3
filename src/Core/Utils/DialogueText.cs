using UnityEngine;

namespace Core.Utils
{
	/// <summary>
	/// A speech bubble over a unit; the text is shown by the UILabel in the bubble. The unit
	/// releases the bubble when its time is over.
	/// </summary>
	public class DialogueText : MonoBehaviour
	{
		public void ShowMessage(string text, GameObject owner, Vector3 localPosition)
		{
			transform.SetParent(owner.transform, false);
			transform.localPosition = localPosition;
			GetComponentInChildren<UILabel>().text = text;
			gameObject.SetActive(true);
		}
	}
}
