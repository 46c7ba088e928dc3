using System;

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Saved game metadata.
    /// </summary>
    public interface ISavedGameMetadata
    {
        /// <value>True if the saved game metadata is open.</value>
        bool IsOpen { get; }

        /// <value>The filename of the saved game.</value>
        string Filename { get; }

        /// <value>Description of the saved game.</value>
        string Description { get; }

        /// <value>URL to the image displayed with the saved game.</value>
        string CoverImageURL { get; }

        /// <value>The total time played for this saved game's metadata.</value>
        TimeSpan TotalTimePlayed { get; }

        /// <value>Last modified timestamp for the saved game's metadata.</value>
        DateTime LastModifiedTimestamp { get; }
    }
}
