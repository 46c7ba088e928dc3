using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Class to manage saved games.
    /// </summary>
    /// <remarks>
    /// Use Google Play's saved game service to manage user's saved games.  This takes care of syncing between multiple devices. 
    /// To use, first authenticate the user by calling PlayGamesPlatform.Authenticate.
    /// </remarks>
    public interface ISavedGameClient
    {
        /// <summary>
        /// Automatically handles any conflicts that arise when opening the specified saved game.
        /// </summary>
        /// <remarks>
        /// This method will open a saved game even if there is a conflict using the specified <see cref="GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy" />.
        /// <see cref="OpenWithManualConflictResolution"/>
        /// </remarks>
        /// <param name="filename">The filename of the saved game.</param>
        /// <param name="source">Where the saved game comes from.</param>
        /// <param name="resolutionStrategy">The strategy on how to handle any conflicts.</param>
        /// <param name="callback">The callback when complete.</param>
        void OpenWithAutomaticConflictResolution(string filename,
            DataSource source,
            ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// Manually handles any conflicts that that arise when opening the specified saved game.
        /// </summary>
        /// <remarks>
        /// This method will open a saved game even if there is a conflict requiring the client
        /// to choose how to resolve the conflict using an IConflictResolver.  ConflictCallback is either
        /// called as part of completedCallback or called separately depending if there is a conflict resolution required.
        /// <see cref="IConflictResolver"/> is the resolver associated with the conflict callback.
        /// 
        /// NOTE:  If there is not conflict, ConflictCallback will never be called.
        /// 
        /// If prefetchDataOnConflict is true, the conflict callback will be called after the data is prefetched.  Otherwise
        /// the data is fetched as needed such as in ResolveConflict.
        /// <see cref="OpenWithAutomaticConflictResolution"/>
        /// </remarks>
        /// <param name="filename">The filename of the saved game.</param>
        /// <param name="source">Where the saved game comes from.</param>
        /// <param name="conflictCallback">The callback to call in the case of conflicts.</param>
        /// <param name="completedCallback">The callback when it is completed.</param>
        /// <param name="prefetchDataOnConflict">
        /// True to prefetch the data on conflict. 
        /// This guarantees that the metadata's saved game data is available in the conflict resolution callbacks.
        /// </param>
        void OpenWithManualConflictResolution(string filename,
            DataSource source,
            bool prefetchDataOnConflict,
            ConflictCallback conflictCallback,
            Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

        /// <summary>
        /// Reads the binary data associated with a saved game's metadata.
        /// </summary>
        /// <param name="metadata">The metadata associated with the saved game.</param>
        /// <param name="completedCallback">The callback to call when read is complete.</param>
        void ReadBinaryData(ISavedGameMetadata metadata,
            Action<SavedGameRequestStatus, byte[]> completedCallback);

        /// <summary>
        /// Shows snapshot selection UI.
        /// </summary>
        /// <param name="uiTitle">Title to display to user.</param>
        /// <param name="maxDisplayedSavedGames">How many results are to be displayed.</param>
        /// <param name="showCreateSaveUI">Show a "create new saved game" entry.</param>
        /// <param name="showDeleteSaveUI">Show a delete feature for each saved game.</param>
        /// <param name="callback">The callback when the UI is complete.</param>
        void ShowSelectSavedGameUI(string uiTitle,
            uint maxDisplayedSavedGames,
            bool showCreateSaveUI,
            bool showDeleteSaveUI,
            Action<SelectUIStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// Commit updates to the associated metadata and data.
        /// </summary>
        /// <param name="metadata">The metadata to update.</param>
        /// <param name="updateForMetadata">The updated metadata.</param>
        /// <param name="updatedBinaryData">The updated binary data to merge with the saved game.</param>
        /// <param name="callback">The callback upon completion of commiting updates.</param>
        void CommitUpdate(ISavedGameMetadata metadata,
            SavedGameMetadataUpdate updateForMetadata,
            byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// Fetchs all saved games metadata.
        /// </summary>
        /// <param name="source">The source of the saved games metadata.</param>
        /// <param name="callback">The callback on completion.</param>
        void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);

        /// <summary>
        /// Delete the specified saved game.
        /// </summary>
        /// <param name="metadata">The metadata associated with the saved game.</param>
        void Delete(ISavedGameMetadata metadata);
    }
}
