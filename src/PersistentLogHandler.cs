using Newtonsoft.Json;
using System;
using System.IO;

namespace dranetix
{
    /// <summary>
    /// Class that is used to persist log messages, and save them on a daily basis. 
    /// It doesn't impose any limitations to the file size or number of files.
    /// The purpose of this class is to save log messages, in case of an exception that cannot be handled.
    /// </summary>
    public class PersistentLogHandler
    {
        private static string logPath;

        static PersistentLogHandler()
        {
            // The path is set even when persistent logging is off, but the folder is created only
            // when it is on.
            logPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
               "Quasalin", "Logs");

            if (!SettingsAccessor.Settings.persistentLog)
            {
                return;
            }

            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }
        }

        /// <summary>
        /// Write does not check persistentLog, and it throws if the folder is missing.
        /// </summary>
        public static void Write(string[] logMessage)
        {
            using (StreamWriter outputFile = File.AppendText(
                Path.Combine(logPath, GenerateLogFileName())))
            {
                for (int i = 0; i < (logMessage.Length); i++)
                {
                    outputFile.WriteLine(logMessage[i]);
                }
            }
        }

        private static string GenerateLogFileName()
        {
            // Day-month-year naming gives one file per day, though these names do not sort by
            // date.
            return "log_" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt";
        }
    }
}
