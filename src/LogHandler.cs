/*
 * Keeps a rolling text log of about 1000 lines in a per-user application data folder, and formats
 * timestamped activity-log lines. The static constructor runs before any member is used. It loads
 * the settings and makes that folder the process's working directory, so the default relative file
 * name resolves there. Write trims the file and then appends; Load returns the retained tail.
 */
using dranetix.Services;
using System;
using System.IO;
using System.Linq;


namespace dranetix
{
    static class LogHandler
    {
        private const string DEFAULT_FILENAME = @"log.txt";
        private const int fileLength = 1000;
        private const int maxLineLength = 920;
        private static Settings settings;

        static LogHandler()
        {
            // Loaded before the working directory changes, so settings.json resolves against the
            // directory current at that moment. debugMode is read from this one copy for the life
            // of the process.
            settings = SettingsHandler<Settings>.Load("settings.json");
            try
            {

                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                if (OperatingSystem.IsMacOS() && folderPath == "")
                {
                    folderPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"/.local/share";
                }

                string dirPath = Path.Combine(folderPath, "Quasalin");

                if (!Directory.Exists(dirPath))
                {
                    if (OperatingSystem.IsMacOS())
                    {
                        try
                        {
                            // On macOS the existing .local/share folder is moved to become the log
                            // folder. If that move fails, an empty folder is created instead.
                            Directory.Move(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"/.local/share", dirPath);
                        }
                        catch (Exception)
                        {
                            Directory.CreateDirectory(dirPath);
                        } 
                    }
                    else
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                }

                // This changes the current directory for the whole process, so it affects every
                // relative path opened afterwards, not only the log file.
                Directory.SetCurrentDirectory(dirPath);
            }
            catch (Exception ex)
            {
                // Because this throws inside a static constructor, the runtime wraps it in a
                // TypeInitializationException, and every later use of LogHandler fails.
                throw new Exception("Cannot create log.txt: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the log message to the log.txt file. <br/>
        /// By default, the log file is kept to 1000 lines by checking if it exceeds the fileLength. 
        /// If it exceeds the fileLength, the oldest lines are dropped before writing the logMessage to the file.
        /// </summary>
        /// <param name="logMessage"></param>
        /// <param name="fileName"></param>
        public static void Write(string logMessage, string fileName = DEFAULT_FILENAME)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    var lines = File.ReadLines(fileName).ToArray();
                    // Trims once the file holds 1000 or more lines. With exactly 1000 lines, the
                    // last 999 are kept and the append below brings the count back to 1000.
                    if (lines.Length > (fileLength - 1))
                    {
                        File.WriteAllLines(fileName, LastLines(lines));
                    }
                }


                using (StreamWriter outputFile = File.AppendText(fileName))
                {
                    outputFile.WriteLine(logMessage);
                }
            }
            catch (Exception ex)
            {
                // Write failures go to the activity log and are not rethrown.
                MenuAccessor.ActivityMenu.AddToActivityLog(ex.Message);
            }
        }

        /// <summary>
        /// Loads the last lines of the log file
        /// </summary>
        /// <param name="fileName"></param>
        public static string[] Load(string fileName = DEFAULT_FILENAME)
        {
            string[] lines = new string[] { };
            try
            {
                if (File.Exists(fileName))
                {
                    lines = File.ReadAllLines(fileName);
                }

                // A missing file yields an empty array. Otherwise at most the last 999 lines are
                // returned, and errors are logged and then rethrown.
                return LastLines(lines);
               
            }
            catch (Exception ex)
            {
                MenuAccessor.ActivityMenu.AddToActivityLog(ex.Message);
                throw new Exception("Unable to load log.txt: " + ex.Message);
            }
        }

        public static string GenerateActivityLogText(string text)
        {
            string value = null;

            if (settings.debugMode)
            {
                value = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss:fff") + ": " + text;
            }
            else
            {
                value = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + ": " + text;
            }

            return value;
        }

        private static string[] LastLines(string[] lines)
        {
            // Keeps the last fileLength - 1 lines. For example, 1200 lines skip 201 and keep 999,
            // while shorter arrays are returned whole.
            return lines.Skip(Math.Max(0, lines.Length - fileLength + 1)).ToArray();
        }

    }
}
