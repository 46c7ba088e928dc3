// Stand-in for NGUI (outside code): UIToggle, a check box or, with a group number, a radio button.
// Written from the callers: a change of value runs onChange; turning one on turns the others of its
// group off (each runs its onChange too). A click turns it on (group) or flips it (no group).
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	static readonly List<UIToggle> list = new List<UIToggle>();

	public List<EventDelegate> onChange = new List<EventDelegate>();
	public int group;

	[SerializeField] bool mValue;

	public bool value
	{
		get { return mValue; }
		set
		{
			if (mValue == value)
				return;
			mValue = value;
			if (value && group != 0)
				foreach (UIToggle t in list.ToArray())
					if (t != this && t.group == group)
						t.value = false;
			EventDelegate.Execute(onChange);
		}
	}

	void OnEnable()
	{
		list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}

	void OnClick()
	{
		value = group != 0 ? true : !value;
	}
}
