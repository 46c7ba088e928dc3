namespace GooglePlayGames.BasicApi.Video
{
    /// <summary>
    /// Sets a listener that will receive updates to capture overlay state,
    /// as determined by user actions on the overlay UI.
    /// Only one listener may be set at a time.
    /// </summary>
    public interface CaptureOverlayStateListener
    {
        /// <summary>
        /// Called when the capture overlay state changes. Will be one of the
        /// following states: Unknown, Shown, Started, Stopped, Dismissed.
        /// </summary>
        void OnCaptureOverlayStateChanged(VideoCaptureOverlayState overlayState);
    }
}
