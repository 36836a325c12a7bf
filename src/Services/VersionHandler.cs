using System.Reflection;
using System.Runtime.InteropServices;

namespace dranetix.Services
{
    /// <summary>
    /// Versions the client reports to the API and shows in its title.
    /// </summary>
    public static class VersionHandler
    {
        public static string ClientVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version!.ToString(3);
        }

        public static string OSVersion()
        {
            return RuntimeInformation.OSDescription;
        }

        public static string DotNetVersion()
        {
            return RuntimeInformation.FrameworkDescription;
        }
    }
}
