namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Show a select saved game UI.
    /// </summary>
    /// <remarks>
    /// +TimedOut +UserClosedUI +InternalError +InvalidInputError +AuthenticationError
    /// </remarks>
    public enum SelectUIStatus
    {
        SavedGameSelected = 1,

        UserClosedUI = 2,

        /// <summary>
        /// The numbering differs from SavedGameRequestStatus: InternalError is -1 here but -2
        /// there, and TimeoutError is swapped in the same way.
        /// </summary>
        InternalError = -1,

        TimeoutError = -2,

        AuthenticationError = -3,

        BadInputError = -4,
    }
}
