using App.Enum;

namespace Core.Utils
{
    /// <summary>
    /// Panel states beyond PANEL_STATE's SHOW and HIDE; NONE is a panel that was never shown.
    /// </summary>
    public static class StatePanel
    {
        public const PANEL_STATE NONE = (PANEL_STATE)(-1);
    }
}
