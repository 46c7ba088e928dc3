// Stand-in for NGUI (outside code): UIInput, a text field. Written from the callers: value keeps the
// text and a change runs onChange. The host types by setting value and ends the entry with Submit(),
// which runs onSubmit as the return key does.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	[SerializeField] string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			if (value == null)
				value = "";
			if (mValue == value)
				return;
			mValue = value;
			EventDelegate.Execute(onChange);
		}
	}

	public void Submit()
	{
		EventDelegate.Execute(onSubmit);
	}
}
