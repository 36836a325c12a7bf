using System.Diagnostics;
using System.Globalization;
using dranetix.Models;

namespace dranetix.Services
{
    /// <summary>
    /// macOS-only actions: the user's locale, the login item and installing a downloaded update.
    /// </summary>
    public static class MacOsActions
    {
        /// <summary>
        /// The running .app bundle, two folders above the executable's folder Contents/MacOS.
        /// </summary>
        private static string AppBundlePath()
        {
            return Path.TrimEndingDirectorySeparator(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..")));
        }

        /// <summary>
        /// The user's locale as a tag such as en-US.
        /// </summary>
        public static string RetrieveUserLocale()
        {
            var process = new LocalProcess("defaults", "read -g AppleLocale");
            string locale = process.Perform() ? process.Output.Trim() : "";
            if (locale != "")
            {
                return locale.Split('@')[0].Replace('_', '-');
            }
            return CultureInfo.CurrentCulture.Name;
        }

        public static void AddApplicationToStartup()
        {
            RunAppleScript($"tell application \"System Events\" to make login item at end with properties {{path:\"{AppBundlePath()}\", hidden:false}}");
        }

        public static void RemoveApplicationFromStartup()
        {
            RunAppleScript($"tell application \"System Events\" to delete login item \"{Path.GetFileNameWithoutExtension(AppBundlePath())}\"");
        }

        private static void RunAppleScript(string script)
        {
            new LocalProcess("osascript", "-e \"" + script.Replace("\"", "\\\"") + "\"").Perform();
        }

        /// <summary>
        /// Mounts quasalin.dmg from the folder, replaces the installed bundle with the one it
        /// holds and starts the client again.
        /// </summary>
        public static void FinalizeUpdateInstall(string folder)
        {
            string mountPoint = Path.Combine(folder, "mount");
            string bundle = AppBundlePath();
            var attach = new LocalProcess("hdiutil", $"attach \"{Path.Combine(folder, "quasalin.dmg")}\" -nobrowse -mountpoint \"{mountPoint}\"");
            if (!attach.Perform())
            {
                throw new Exception(attach.Error);
            }

            string newBundle = Directory.GetDirectories(mountPoint, "*.app").First();
            new LocalProcess("rm", $"-rf \"{bundle}\"").Perform();
            var copy = new LocalProcess("cp", $"-R \"{newBundle}\" \"{bundle}\"");
            bool copied = copy.Perform();
            new LocalProcess("hdiutil", $"detach \"{mountPoint}\"").Perform();
            if (!copied)
            {
                throw new Exception(copy.Error);
            }

            Process.Start("open", $"-n \"{bundle}\"");
            Environment.Exit(0);
        }
    }
}
