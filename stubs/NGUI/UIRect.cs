// Stand-in for NGUI (outside code): UIRect, the base of widgets and panels. Written from the callers:
// the left/right anchor offsets they set, and alpha.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();

	public abstract float alpha { get; set; }
}
