namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Conflict resolution strategy.
    /// </summary>
    /// <remarks>
    /// +UseLongestPlaytime +UseOriginal
    /// </remarks>
    public enum ConflictResolutionStrategy
    {
        /// <summary>
        /// Use the one with longest play time. Consider score as a tie breaker.
        /// </summary>
        UseLongestPlaytime = 0x00000000,

        /// <summary>
        /// Use the one originally picked.
        /// </summary>
        UseOriginal = 0x00000001,

        /// <summary>
        /// Use the one not originally picked.
        /// </summary>
        UseUnmerged = 0x00000002,

        /// <summary>
        /// Requires manual resolution using IConflictResolver.  This is not actually a resolution stratgegy.
        /// </summary>
        UseManual = 0x00000003,

        /// <summary>
        /// Use last "known good" version when deciding how to resolve.
        /// </summary>
        /// <remarks>
        /// A last "known good" version is one that has has been uploaded and opened by a
        /// user (no deleted). The time the version was opened by that user uploaded the
        /// version would also be consider a "known good".
        /// </remarks>
        UseLastKnownGood = 0x00000004,

        /// <summary>
        /// Use most recently saved version when resolving saved games conflict.
        /// </summary>
        UseMostRecentlySaved = 0x00000005,
    }
}
