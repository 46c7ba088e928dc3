// Stand-in for NGUI (outside code): UIButton, a clickable widget with an onClick list. Written from the
// callers: isEnabled switches the object's collider (or, without one, a flag of its own), so a disabled
// button takes no touch at all (see UICamera); a click on an enabled one runs onClick.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] bool mIsEnabled = true;

	public bool isEnabled
	{
		get
		{
			if (!enabled)
				return false;
			Collider col = GetComponent<Collider>();
			return col != null ? col.enabled : mIsEnabled;
		}
		set
		{
			Collider col = GetComponent<Collider>();
			if (col != null)
				col.enabled = value;
			else
				mIsEnabled = value;
		}
	}

	void OnClick()
	{
		if (isEnabled)
			EventDelegate.Execute(onClick);
	}
}
