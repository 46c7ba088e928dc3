namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Represents the possible states of the video capture overlay
    /// </summary>
    public enum VideoCaptureOverlayState
    {
        /// <summary>
        /// Unknown state - unexpected.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// The overlay was dismissed by either the user or the system. This
        /// is equivalent to the Activity being destroyed.
        /// </summary>
        Dismissed = 4,

        /// <summary>
        /// The overlay is being shown. The capture pipeline will be starting.
        /// </summary>
        Shown = 1,

        /// <summary>
        /// Video capture has started and is in progress.
        /// </summary>
        Started = 2,

        /// <summary>
        /// Video capture has stopped.
        /// </summary>
        Stopped = 3
    }
}
