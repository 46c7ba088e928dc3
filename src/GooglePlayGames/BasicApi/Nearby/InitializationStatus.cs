/*
 * Three Nearby initialization outcomes, with 0 meaning success and nonzero values meaning
 * update-required or internal-error cases.
 */
namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Inialization status.
    /// </summary>
    public enum InitializationStatus
    {
        Success = 0,
        VersionUpdateRequired = 1,
        InternalError = 2
    }
}
