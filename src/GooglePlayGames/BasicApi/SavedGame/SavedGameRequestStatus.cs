namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Status of an operation in regards to requesting for a saved game.
    /// </summary>
    /// <remarks>
    /// +Success +TimeoutError +InternalError +AuthenticationError +BadInputError
    /// </remarks>
    public enum SavedGameRequestStatus
    {
        /// <summary>
        /// Success is the only positive value; every error code is negative, from -1 to -4.
        /// </summary>
        Success = 1,

        TimeoutError = -1,

        InternalError = -2,

        AuthenticationError = -3,

        BadInputError = -4,
    }
}
