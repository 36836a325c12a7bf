/*
 * Reports the current platform through RuntimeInformation, which the file and log handlers use to
 * pick path separators and the macOS log-folder fallback.
 */
using System;
using System.Runtime.InteropServices;

namespace dranetix
{
    /// <summary>
    /// This name hides System.OperatingSystem inside the namespace dranetix.
    /// </summary>
    public static class OperatingSystem
    {
        public static bool IsWindows()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        public static bool IsMacOS()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        }

        public static bool IsLinux()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        }
    }
}
