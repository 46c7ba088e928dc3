// Stand-in for NGUI (outside code): UIEventTrigger, an onClick list run by the click message. Written
// from the callers.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	void OnClick()
	{
		EventDelegate.Execute(onClick);
	}
}
