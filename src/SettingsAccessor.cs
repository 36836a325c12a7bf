/*
 * Loads settings.json once at type initialization and returns that same shared instance on every
 * read.
 */
namespace dranetix
{
    public class SettingsAccessor
    {
        private static Settings settings = SettingsHandler<Settings>.Load("settings.json");
        public static Settings Settings
        {
            get
            {
                return settings;
            }
        }
    }
}
