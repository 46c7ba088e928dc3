// Stand-in for NGUI (outside code): UITable, stacks its children by their widget sizes. Written from
// the callers: Reposition puts the active children (all of them when hideInactive is off) one under
// another in sibling order, or by name when sorting is Alphabetic. repositionNow asks for a Reposition
// on the next frame.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public enum Sorting
	{
		None,
		Alphabetic,
	}

	public Sorting sorting = Sorting.None;
	public bool hideInactive = true;
	public bool repositionNow;

	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf)
				list.Add(t);
		}
		if (sorting == Sorting.Alphabetic)
			list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));

		float y = 0f;
		foreach (Transform t in list)
		{
			t.localPosition = new Vector3(0f, y, t.localPosition.z);
			UIWidget w = t.GetComponent<UIWidget>();
			y -= w != null ? w.height : 0;
		}
	}

	void Update()
	{
		if (repositionNow)
			Reposition();
	}
}
