// Stand-in for NGUI (outside code): UIPanel, the clipping area that groups widgets. Written from the
// callers: alpha, depth, sorting order, the clip region and offset, its corners and sizes. Without art
// the region defaults to a 1280x720 screen around the panel.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	static readonly List<UIPanel> list = new List<UIPanel>();

	[SerializeField] float mAlpha = 1f;

	public int depth;
	public int sortingOrder;
	public Vector4 baseClipRegion = new Vector4(0f, 0f, 1280f, 720f);
	public Vector2 clipOffset;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	// One above the highest depth of the enabled panels.
	public static int nextUnusedDepth
	{
		get
		{
			int highest = int.MinValue;
			foreach (UIPanel p in list)
				highest = Mathf.Max(highest, p.depth);
			return highest == int.MinValue ? 0 : highest + 1;
		}
	}

	// Bottom-left, top-left, top-right, bottom-right of the clip region in world space.
	public Vector3[] worldCorners
	{
		get
		{
			float cx = baseClipRegion.x + clipOffset.x;
			float cy = baseClipRegion.y + clipOffset.y;
			float hw = baseClipRegion.z * 0.5f;
			float hh = baseClipRegion.w * 0.5f;
			return new Vector3[]
			{
				transform.TransformPoint(new Vector3(cx - hw, cy - hh, 0f)),
				transform.TransformPoint(new Vector3(cx - hw, cy + hh, 0f)),
				transform.TransformPoint(new Vector3(cx + hw, cy + hh, 0f)),
				transform.TransformPoint(new Vector3(cx + hw, cy - hh, 0f)),
			};
		}
	}

	public Vector2 GetViewSize()
	{
		return new Vector2(baseClipRegion.z, baseClipRegion.w);
	}

	public Vector2 GetWindowSize()
	{
		return new Vector2(baseClipRegion.z, baseClipRegion.w);
	}

	void OnEnable()
	{
		list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}
}
