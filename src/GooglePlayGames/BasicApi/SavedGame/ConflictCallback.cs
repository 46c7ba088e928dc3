namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Conflict callback.
    /// </summary>
    public delegate void ConflictCallback(IConflictResolver resolver,
        ISavedGameMetadata original,
        byte[] originalData,
        ISavedGameMetadata unmerged,
        byte[] unmergedData);
}
