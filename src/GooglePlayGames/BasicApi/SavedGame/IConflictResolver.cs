namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Conflict resolver.
    /// </summary>
    public interface IConflictResolver
    {
        /// <summary>
        /// Choose the specified metadata to resolve a conflict.
        /// </summary>
        /// <param name="chosenMetadata">The chosen metadata.</param>
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);

        /// <summary>
        /// Resolve a conflict using the metadata, updated metadata, and binary data specified.
        /// </summary>
        /// <remarks>
        /// In the case the conflict could not be resolved, don't call this method. Instead
        /// just call ChooseMetadata.
        /// </remarks>
        /// <param name="chosenMetadata">The chosen metadata.</param>
        /// <param name="metadataUpdate">Metadata update that is applied.</param>
        /// <param name="updatedData">Updated data that is applied.</param>
        void ResolveConflict(ISavedGameMetadata chosenMetadata,
            SavedGameMetadataUpdate metadataUpdate,
            byte[] updatedData);
    }
}
