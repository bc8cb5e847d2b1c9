using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Resin3Calculator.Settings;
using Resin3Calculator.Services;

namespace Resin3Calculator
{
    /// <summary>
    /// Plugin entry point. Hosts shared state (settings, localization bootstrap).
    /// </summary>
    public class Resin3CalculatorPlugin : PlugIn
    {
        private PluginSettings? _calculatorSettings;

        public Resin3CalculatorPlugin()
        {
            // The host constructs the plugin, so the static Instance is available from that point
            // on. Code that reads it earlier gets null despite the non-null annotation.
            Instance = this;
        }

        public static Resin3CalculatorPlugin Instance { get; private set; } = null!;

        public override PlugInLoadTime LoadTime => PlugInLoadTime.AtStartup;

        /// <summary>
        /// Calculator settings backed by the plugin's persistent settings.
        /// </summary>
        public PluginSettings CalculatorSettings
        {
            get
            {
                // Settings are created lazily on first access. The stored language is pushed into
                // Loc at the same moment, so strings looked up afterwards use that language.
                if (_calculatorSettings == null)
                {
                    _calculatorSettings = new PluginSettings(this.Settings);
                    Loc.CurrentLanguage = _calculatorSettings.Language;
                }
                return _calculatorSettings;
            }
        }
    }
}
