namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// The collection from which to read scores from
    /// </summary>
    public enum LeaderboardCollection
    {
        /// <summary>
        /// Ranked from all players
        /// </summary>
        Public = 1,

        /// <summary>
        /// Ranked from the player's friends
        /// </summary>
        Social = 2,
    }
}
