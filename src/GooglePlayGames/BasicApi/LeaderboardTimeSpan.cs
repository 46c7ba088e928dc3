namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Descripts the time range of the scores to retrieve.
    /// </summary>
    public enum LeaderboardTimeSpan
    {
        /// <summary>
        /// Represents Daily for the timespan.
        /// </summary>
        Daily = 1,

        /// <summary>
        /// Represents Weekly for the timespan
        /// </summary>
        Weekly = 2,

        /// <summary>
        /// Represents All time for the timespan.
        /// </summary>
        AllTime = 3
    }
}
