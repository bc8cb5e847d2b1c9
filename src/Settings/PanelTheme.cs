namespace Resin3Calculator.Settings
{
    /// <summary>
    /// Anzeigemodus des Panels.
    /// </summary>
    public enum PanelTheme
    {
        /// <summary>Folgt dem Rhino-Theme.</summary>
        FollowRhino = 0,
        /// <summary>Fester heller Modus.</summary>
        Light = 1,
        /// <summary>Fester dunkler Modus.</summary>
        Dark = 2,
    }
}
