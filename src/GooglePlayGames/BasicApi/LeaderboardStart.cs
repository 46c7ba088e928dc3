namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Descripts where the leaderboard should start loading the scores.
    /// </summary>
    public enum LeaderboardStart
    {
        /// <summary>
        /// Load scores starting from the top.
        /// </summary>
        TopScores = 1,

        /// <summary>
        /// Load scores around the player.
        /// </summary>
        PlayerCentered = 2,
    }
}
