/// <summary>
/// This namespace holds all configuration logic - it does not belong in Core namespace,
/// since Core doesnt have anything to do with settings.
/// </summary>
namespace dranetix
{
    /// <summary>
    /// Data-class for the settings object (settings.json)
    /// </summary>
    public class Settings : SettingsHandler<Settings>
    {
        /// <summary>
        /// The property names match the settings.json keys exactly, because Newtonsoft maps them by
        /// name.
        /// </summary>
        public string? apiUser { get; set; }
        public string? apiKey { get; set; }
        public string? inputPath { get; set; }
        public string? successPath { get; set; }
        public string? outputPath { get; set; }
        public string? failPath { get; set; }
        public string? locale { get; set; }
        public string? responseFormat { get; set; }
        public bool openOnStartUp { get; set; }
        public bool useFileIntegration { get; set; }
        public bool minimizeOnStartUp { get; set; }
        public string ?version { get; set; }
        public string ?apiUrl { get; set; }
        public string ?wsUrl { get; set; }
        public string ?psUrl { get; set; }
        public string? psDomain { get; set; }
        public bool debugMode { get; set; }
        public bool persistentLog { get; set; }
        public string? proxyUrl { get; set; }
        public string? proxyUsername { get; set; }
        public string? proxyPassword { get; set; }
        /// <summary>
        /// When true, PrintThread reports success without sending anything to a printer.
        /// </summary>
        public bool testPrint { get; set; }
    }
}
