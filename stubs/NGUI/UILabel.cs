// Stand-in for NGUI (outside code): UILabel, a text widget. Written from the callers: it keeps its
// text, font size and overflow mode; nothing is drawn or measured.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow
	{
		ShrinkContent,
		ResizeFreely,
	}

	public string text = "";
	public int fontSize = 16;
	public Overflow overflowMethod;
	public Font trueTypeFont;
}
