using dranetix.Models;
using dranetix.Services;
using System;

namespace dranetix
{
    class PrintHandlerUnix
    {
        /// <summary>
        /// Creates a new local process using the LocalProcess class, and sets the start arguments depending on the format of the print job. 
        /// Returns true if the print job is successful, otherwise it logs the error and returns false.
        /// </summary>
        /// <param name="printerName"></param>
        /// <param name="fileName"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static bool SendFileToPrinter(string printerName, string fileName, string format)
        {
            try
            {
                string fileNameArgument = "lpr";

                // ZPL is sent raw so that lpr passes it unchanged to the printer instead of
                // filtering it.
                string argument = format == "zpl" ? "-P " + Quote(printerName) + " -o raw " + Quote(fileName) : "-P " + Quote(printerName) + " " + Quote(fileName);

                LocalProcess localProcess = new LocalProcess(fileNameArgument, argument);

                if (!localProcess.Perform())
                {
                    throw new Exception(localProcess.Error);
                }

                return true;
            }
            catch (Exception ex)
            {
                MenuAccessor.ActivityMenu.AddToActivityLog(ex.Message);
                return false;
            }
        }

        private static string Quote(string value)
        {
            // Null becomes an empty quoted string, and embedded quotes are escaped with
            // backslashes, so a name with spaces stays one argument.
            return "\"" + (value ?? "").Replace("\"", "\\\"") + "\"";
        }
    }
}
