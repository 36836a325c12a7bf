using Newtonsoft.Json;
using System;
using System.IO;

namespace dranetix
{
    /// <summary>
    /// Class for handling JSON config files
    /// </summary>
    /// <typeparam name="T"> Defines which kind of settings object to use for extended models</typeparam>
    public class SettingsHandler<T> where T : new()
    {
        private const string DEFAULT_FILENAME = "settings.json";
        
        /// <summary>
        /// Loads working directory to either global client settings folder, or local repo directory
        /// </summary>
        public SettingsHandler()
        {
            // Any failure is rethrown as a plain Exception with the message text, which drops the
            // original stack trace.
            try
            {
                string clientFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                // On macOS an empty LocalApplicationData path falls back to ~/.local/share.
                if (OperatingSystem.IsMacOS() && clientFolder == "")
                {
                    clientFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/.local/share";
                }

                var combineClientFolder = Path.Combine(clientFolder, "Quasalin");
                    

                if (!Directory.Exists(combineClientFolder))
                {
                    if (OperatingSystem.IsMacOS())
                    {
                        // Try to migrate existing settings from the previous settings location
                        try
                        {

                            Directory.CreateDirectory(combineClientFolder);

                            // When clientFolder already fell back to ~/.local/share, the source
                            // and destination are the same folder, which was just created, so
                            // there is nothing to copy.
                            var oldAppFiles = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/.local/share", "Quasalin"));

                            foreach (var oldFilename in oldAppFiles)
                            {
                                var newFilename = Path.GetFileName(oldFilename);
                                var newPath = Path.Combine(combineClientFolder, newFilename);
                                File.Copy(oldFilename, newPath, true);
                            }
                            
                        }
                        catch (Exception)
                        {
                            // If the migration fails, the directory is still ensured so startup
                            // can continue.
                            Directory.CreateDirectory(combineClientFolder);
                        }

                    }
                    else
                    {
                        Directory.CreateDirectory(combineClientFolder);
                    }

                }

                // Changes the process working directory, so relative names such as settings.json
                // and log.txt resolve inside the Quasalin folder.
                Directory.SetCurrentDirectory(combineClientFolder);

            }
            catch (Exception ex)
            {
                throw new Exception("Cannot create settings.json " + ex.Message);
            }
            
        }
        /// <summary>
        /// Dumps settings to JSON-file
        /// </summary>
        /// <param name="fileName">File path</param>
        public void Save(string fileName = DEFAULT_FILENAME)
        {
            // Serialises the runtime object, so the properties of the subclass are written too.
            File.WriteAllText(fileName, JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// Populates the dataholder T with settings
        /// </summary>
        /// <param name="fileName">File path</param>
        /// <returns>Populated settings-dataholder</returns>
        /// <exception cref="Exception"></exception>
        public static T Load(string fileName = DEFAULT_FILENAME)
        {
            T settings = new T();

            try
            {
                // If the file is missing, a default T is returned, not an error.
                if (File.Exists(fileName))
                {
                    // A file containing only "null" makes DeserializeObject return null.
                    settings = JsonConvert.DeserializeObject<T>(File.ReadAllText(fileName));
                }

                
            }
            catch (Exception e)
            {
                string message = "Unable to load settings due to invalid JSON formatting: " + e.Message;
                LogHandler.Write(LogHandler.GenerateActivityLogText(message), "log.txt");
                // The parse error is logged to log.txt before being rethrown, because this can run
                // before the UI exists.
                throw new Exception(message);
            }
            
            return settings;
        }
    }
}
