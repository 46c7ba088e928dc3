// Stand-in for NGUI (outside code): UIInput, a text field. Written from the callers: value keeps the
// text and a change runs onChange. The host types by setting value and ends the entry with Submit(),
// which runs onSubmit as the return key does.
// Its label (bound in the prefab as `label = ...`, else the first UILabel under it) shows the value:
// setting value sets label.text (the chat panels send the label's text). The other way round, when
// something else sets the label's text, value reads that text (without onChange). The label's text
// from before the first use (a placeholder) is not taken as the value.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public UILabel label;

	[SerializeField] string mValue = "";
	string mShown;	// the text the label had when last looked at or set from value

	public string value
	{
		get
		{
			UILabel lb = Label();
			if (lb != null && lb.text != mShown)
			{
				mValue = lb.text ?? "";
				mShown = lb.text;
			}
			return mValue;
		}
		set
		{
			if (value == null)
				value = "";
			UILabel lb = Label();
			if (lb != null)
			{
				lb.text = value;
				mShown = value;
			}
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

	UILabel Label()
	{
		if (label == null)
		{
			label = GetComponentInChildren<UILabel>(true);
			if (label != null)
				mShown = label.text;
		}
		else if (mShown == null)
			mShown = label.text;
		return label;
	}
}
