namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Capture modes supported by the video capture API
    /// </summary>
    public enum VideoCaptureMode
    {
        /// <summary>
        /// Unable to determine the capture mode.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Represents capturing video to a file.
        /// </summary>
        File,

        /// <summary>
        /// Represents capturing video to stream.
        /// </summary>
        Stream
    }
}
