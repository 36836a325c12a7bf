using Avalonia.Headless.XUnit;
using Xunit;
using static dranetix.Tests.TestSupport;

namespace dranetix.Tests
{
    public class FileIntegrationTests
    {
        /// <summary>
        /// CreateDirectory does nothing for folders that already exist, so the same root can be
        /// reused between runs.
        /// </summary>
        private static Settings Folders(string root, string format)
        {
            foreach (var folder in new[] { "in", "out", "ok", "fail" })
            {
                Directory.CreateDirectory(Path.Combine(root, folder));
            }
            return WriteSettings(settings =>
            {
                settings.useFileIntegration = true;
                settings.inputPath = Path.Combine(root, "in");
                settings.outputPath = Path.Combine(root, "out");
                settings.successPath = Path.Combine(root, "ok");
                settings.failPath = Path.Combine(root, "fail");
                settings.responseFormat = format;
            });
        }

        [AvaloniaFact]
        public void RequestFilesBecomeApiCallsWithResponseFiles()
        {
            string root = Path.Combine(DataFolder, "integration");
            var clients = new ClientHandler();
            clients.InitializeClients(Folders(root, "xml"));
            try
            {
                File.WriteAllText(Path.Combine(root, "in", "create.json"), "{\"method\": \"POST\", \"name\": \"Box\"}");
                WaitFor(() => File.Exists(Path.Combine(root, "ok", "create.json")));
                string created = File.ReadAllText(Path.Combine(root, "out", "create.xml"));
                Assert.Contains("<name>Box</name>", created);
                Assert.Contains("<success>true</success>", created);
                string id = System.Text.RegularExpressions.Regex.Match(created, "<id>(.*?)</id>").Groups[1].Value;

                File.WriteAllText(Path.Combine(root, "in", "lookup.xml"), $"<request><method>GET</method><id>{id}</id></request>");
                WaitFor(() => File.Exists(Path.Combine(root, "ok", "lookup.xml")));
                Assert.Contains("<name>Box</name>", File.ReadAllText(Path.Combine(root, "out", "lookup.xml")));

                // PATCH is expected to be refused and moved to the fail folder.
                File.WriteAllText(Path.Combine(root, "in", "bad.json"), "{\"method\": \"PATCH\"}");
                WaitFor(() => File.Exists(Path.Combine(root, "fail", "bad.json")));
                Assert.Contains("HTTP Method defined in file is out of scope", Log());
            }
            finally
            {
                clients.StopClients();
            }
        }

        [AvaloniaFact]
        public void FourFailuresInARowStopTheIntegrationEvenAfterASuccess()
        {
            string root = Path.Combine(DataFolder, "budget");
            var clients = new ClientHandler();
            clients.InitializeClients(Folders(root, "json"));
            try
            {
                File.WriteAllText(Path.Combine(root, "in", "create.json"), "{\"method\": \"POST\", \"name\": \"Crate\"}");
                WaitFor(() => File.Exists(Path.Combine(root, "ok", "create.json")));
                // Removing the input folder after one success makes every later scan fail. Exactly
                // four "Unable to locate input folder" lines are expected before "File transfer
                // halted", so the earlier success buys no extra attempts.
                Directory.Delete(Path.Combine(root, "in"));

                WaitFor(() => Log().Contains("File transfer halted"), 30);
                string missing = "Unable to locate input folder: " + Path.Combine(root, "in");
                Assert.Equal(4, Log().Split(missing).Length - 1);
            }
            finally
            {
                clients.StopClients();
            }
        }
    }
}
