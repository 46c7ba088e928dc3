namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Represents Android gravity for UI popups
    /// </summary>
    public enum Gravity
    {
        /// <summary>
        /// These values match the android.view.Gravity constants of the same names.
        /// </summary>
        TOP = 48,

        BOTTOM = 80,

        LEFT = 3,

        RIGHT = 5,

        CENTER_HORIZONTAL = 0x01,
    }
}
