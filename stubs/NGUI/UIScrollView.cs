// Stand-in for NGUI (outside code): UIScrollView, a draggable area. Written from the callers. There is
// no dragging without a screen, so the view never moves: ResetPosition and UpdateScrollbars leave it as
// it is, and onStoppedMoving is kept for the caller that sets it.
public class UIScrollView : UnityEngine.MonoBehaviour
{
	public delegate void OnDragNotification();

	public OnDragNotification onStoppedMoving;

	public void ResetPosition()
	{
	}

	public void UpdateScrollbars(bool recalculateBounds)
	{
	}
}
