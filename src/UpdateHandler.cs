/*
 * Checks a remote JSON manifest for a newer client build, then downloads it, checks its SHA-512
 * hash and passes it to a platform installer. RetrieveAndSetRemoteData fills the remote fields.
 * NewerVersionAvailable calls it, then compares the remote version with the running assembly's
 * version and with the manifest's minimum OS version. DownloadUpdate reads remoteUpdateUrl and
 * remoteUpdateHash, so one of the other two public methods must run first. Each public step writes
 * exceptions to the activity log and returns false instead of throwing.
 */
using Newtonsoft.Json.Linq;
using dranetix.Services;
using dranetix.ViewModels;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;

namespace dranetix
{
    public class UpdateHandler
    {
        private string remoteUpdateHash;
        private string remoteUpdateUrl;
        private string remoteUpdateVersion;
        private string remoteUpdateRequiredOSVersion;

        public string RemoteUpdateHash { get => remoteUpdateHash; set => remoteUpdateHash = value; }
        public string RemoteUpdateUrl { get => remoteUpdateUrl; set => remoteUpdateUrl = value; }
        public string RemoteUpdateVersion { get => remoteUpdateVersion; set => remoteUpdateVersion = value; }

        public UpdateHandler()
        {
        }
        /// <summary>
        /// Returns true only when the manifest parses, its version is strictly greater and the OS
        /// is new enough.
        /// </summary>
        public bool NewerVersionAvailable()
        {
            try
            {
                RetrieveAndSetRemoteData();

                Version? localVersion = Assembly.GetExecutingAssembly().GetName().Version;

                // If the manifest could not be read, remoteUpdateVersion stays as it was; when it
                // is null, new Version throws and the catch below returns false. Unset version
                // parts compare lower, so remote "3.1.0" is not newer than local 3.1.0.0.
                return new Version(remoteUpdateVersion) > localVersion && IsCompatibleWithNewVersion();
            }
            catch (Exception e)
            {
                MenuAccessor.ActivityMenu.AddToActivityLog(e.Message);
            }
            return false;
        }
        public bool RetrieveAndSetRemoteData()
        {
            using WebClient webClient = new WebClient();
            try
            {
                string versionJSONUrl = "";
                // Every OS other than Windows, Linux included, reads the macOS manifest.
                if (OperatingSystem.IsWindows())
                {
                    versionJSONUrl = "https://downloads.example/print-client/windows/v3/version.json";
                }
                else
                {
                    versionJSONUrl = "https://downloads.example/print-client/macos/v3/version.json";
                }

                var response = webClient.DownloadString(versionJSONUrl).Trim();
                var jsonResponse = JObject.Parse(response);

                remoteUpdateVersion = (string)jsonResponse["version"];
                // The hash sits under update_hash.value; if update_hash is absent, indexing the
                // null token throws and the method returns false.
                remoteUpdateHash = (string)jsonResponse["update_hash"]["value"];
                remoteUpdateRequiredOSVersion = (string)jsonResponse["required_os_version"];

                // On an OS that is neither Windows nor macOS, remoteUpdateUrl is left unchanged.
                if (OperatingSystem.IsWindows())
                {
                    remoteUpdateUrl = (string)jsonResponse["update_url"] + "quasalin.zip";
                }
                else if (OperatingSystem.IsMacOS())
                {
                    remoteUpdateUrl = (string)jsonResponse["update_url"] + "quasalin.dmg";
                }

                return true;

            }
            catch (Exception e)
            {
                MenuAccessor.ActivityMenu.AddToActivityLog(e.Message);
            }
            return false;
        }

        public bool DownloadUpdate()
        {
            ActivityMenuViewModel menuUpdate = MenuAccessor.ActivityMenu;
            try
            {
                menuUpdate.AddToActivityLog("Beginning update...");

                // GetTempFileName creates an empty file, which DownloadFile then overwrites.
                string tempZipFile = Path.GetTempFileName();

                menuUpdate.AddToActivityLog("Downloading " + remoteUpdateUrl + "...");

                using WebClient webClient = new WebClient();

                webClient.DownloadFile(remoteUpdateUrl, tempZipFile);

                menuUpdate.AddToActivityLog("Download complete.");
                menuUpdate.AddToActivityLog("Validating download...");

                // Both sides are trimmed and lower-cased, so a manifest hash in upper-case hex
                // still matches. On a mismatch the download is deleted and nothing is installed.
                if (GetSHA512HashFromFile(tempZipFile).Trim().ToLower() != remoteUpdateHash.Trim().ToLower())
                {
                    File.Delete(tempZipFile);
                    menuUpdate.AddToActivityLog("Validation failed! Please contact customer support");
                    return false;
                }

                menuUpdate.AddToActivityLog("Validation success.");

                // The folder has a random new name, so it is normally empty; if not, it is deleted
                // and recreated.
                string tempDirectory = GetTemporaryDirectory();

                // Clear folder if not empty
                if (!IsDirectoryEmpty(tempDirectory))
                {
                    Directory.Delete(tempDirectory, true);
                    Directory.CreateDirectory(tempDirectory);
                }

                menuUpdate.AddToActivityLog("Installing update...");

                if (OperatingSystem.IsWindows())
                {
                    ZipFile.ExtractToDirectory(tempZipFile, tempDirectory);
                    File.Delete(tempZipFile);
                    // The archive is deleted before the extracted folder is handed to the Windows
                    // installer step.
                    WindowsActions.FinalizeUpdateInstall(tempDirectory);

                }
                else if (OperatingSystem.IsMacOS())
                {
                    // The macOS installer expects the image under the fixed name quasalin.dmg.
                    File.Move(tempZipFile, tempDirectory + "/quasalin.dmg");
                    MacOsActions.FinalizeUpdateInstall(tempDirectory);
                }
            }
            catch (Exception e)
            {
                menuUpdate.AddToActivityLog(e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hashes the whole file and writes each of the 64 bytes as two lower-case hex digits,
        /// giving 128 characters; for example, byte 0x0A becomes "0a".
        /// </summary>
        private static string GetSHA512HashFromFile(string fileName)
        {
            var checksum = "";

            using (var stream = new FileStream(fileName, FileMode.Open))
            {
                using (var cryptoProvider = SHA512.Create())
                {
                    var hash = cryptoProvider.ComputeHash(stream);
                    var formattedHash = new StringBuilder();
                    for (var i = 0; i < hash.Length; i++)
                    {
                        formattedHash.Append(hash[i].ToString("x2"));
                    }
                    checksum = formattedHash.ToString();
                }
            }

            return checksum;
        }

        public bool IsDirectoryEmpty(string path)
        {
            // Any file or subfolder makes this false. A missing path throws.
            return !Directory.EnumerateFileSystemEntries(path).Any();
        }

        public string GetTemporaryDirectory()
        {
            // GetRandomFileName only produces a name; the folder itself is made by the next line.
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);

            return tempDirectory;
        }

        private bool IsCompatibleWithNewVersion()
        {
            // A blank or missing requirement means no minimum OS version.
            if (string.IsNullOrWhiteSpace(remoteUpdateRequiredOSVersion))
            {
                return true;
            }

            Version currentVersion = Environment.OSVersion.Version;
            Version requiredVersion = new Version(remoteUpdateRequiredOSVersion);

            // For example, a current version of 10.0.19045.0 against a required "10.0" is true,
            // because the required build and revision are unset and compare lower.
            bool versionMatch = currentVersion >= requiredVersion;

            // Settings are read again from settings.json in the current directory, only to check
            // the debug flag.
            Settings settings = Settings.Load();
            if(settings.debugMode)
            {
                MenuAccessor.ActivityMenu.AddToActivityLog($"Current version: {currentVersion}. Required version: {requiredVersion}. Compatible: {versionMatch}");
            }

            return versionMatch;
        }
    }
}
