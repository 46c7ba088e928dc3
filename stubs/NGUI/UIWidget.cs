// Stand-in for NGUI (outside code): UIWidget, a drawn rectangle. Written from the callers: it keeps
// its colour, alpha, size and pivot; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		Left,
		Center,
	}

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;
	public int width = 100;
	public int height = 100;

	public override float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	public Vector2 localSize { get { return new Vector2(width, height); } }

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}

	// The art is a blank placeholder, so the size stays as it is.
	public virtual void MakePixelPerfect()
	{
	}
}
