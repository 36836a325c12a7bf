using System.Diagnostics;
using Microsoft.Win32;

namespace dranetix.Services
{
    /// <summary>
    /// Windows-only actions: the start-up Run entry and installing a downloaded update.
    /// </summary>
    public static class WindowsActions
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string AppName = "Quasalin";

        public static void AddApplicationToStartup()
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKey, true)!;
            key.SetValue(AppName, "\"" + Environment.ProcessPath + "\"");
        }

        public static void RemoveApplicationFromStartup()
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKey, true)!;
            key.DeleteValue(AppName, false);
        }

        /// <summary>
        /// Copies the extracted update over the installed files once this process has ended, then
        /// starts the client again.
        /// </summary>
        public static void FinalizeUpdateInstall(string folder)
        {
            string script = Path.Combine(folder, "install_update.cmd");
            File.WriteAllLines(script, new[]
            {
                "@echo off",
                "timeout /t 3 /nobreak > nul",
                $"xcopy \"{Path.Combine(folder, "*")}\" \"{AppContext.BaseDirectory}\" /e /y /q",
                $"start \"\" \"{Environment.ProcessPath}\"",
            });
            Process.Start(new ProcessStartInfo("cmd.exe", "/c \"" + script + "\"") { CreateNoWindow = true, UseShellExecute = false });
            Environment.Exit(0);
        }
    }
}
