namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Represents common video quality levels that may be supported
    /// </summary>
    public enum VideoQualityLevel
    {
        /// <summary>
        /// Unknown level - unexpected
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// **SD** - the lowest quality level - 480x320 @ 30fps
        /// </summary>
        SD,

        /// <summary>
        /// **High Definition** - 1280x720 @ 30fps
        /// </summary>
        HD,

        /// <summary>
        /// **Extra High Definition** - 1920x1080
        /// </summary>
        XHD,

        /// <summary>
        /// **Full High Definition** - 1920x1080 @ 60fps
        /// </summary>
        FullHD
    }
}
