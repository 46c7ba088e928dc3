namespace App.UI
{
    /// <summary>
    /// Slider that is carried by a swipe: dragging the thumb moves value between 0 and 1, and
    /// onDragFinished runs when the finger lets go, so the owner can snap it to an end.
    /// </summary>
    public class UISwipe : UISlider
    {
        public delegate void OnDragFinished();

        public OnDragFinished onDragFinished;

        /// <summary>
        /// NGUI sends OnDragEnd to the widget under the finger when a drag ends.
        /// </summary>
        void OnDragEnd()
        {
            if (onDragFinished != null)
            {
                onDragFinished();
            }
        }
    }
}
