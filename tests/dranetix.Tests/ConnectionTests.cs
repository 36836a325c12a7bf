using Avalonia.Headless.XUnit;
using dranetix.Services;
using Newtonsoft.Json.Linq;
using Xunit;
using static dranetix.Tests.TestSupport;

namespace dranetix.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// Splitting on part gives one more piece than there are occurrences. For example, "a-b-c"
        /// split on "-" gives 3 pieces, so the count is 2.
        /// </summary>
        private static int Count(string text, string part) => text.Split(part).Length - 1;

        [AvaloniaFact]
        public void ConnectsShowsTheAccountAndAnswersServerCommands()
        {
            // The menu is reached statically, so an earlier test may have left the name set.
            // Clearing it means the wait below passes only once this connection sets the name
            // again.
            MenuAccessor.Menu.NameText = "";
            var clients = StartClients(new ClientHandler(), WriteSettings());
            try
            {
                WaitFor(() => MenuAccessor.Menu.NameText == "Demo Account" && MenuAccessor.Menu.IsOnline);
                string host = Environment.MachineName;

                Post("/stub/messages", new JObject { ["name"] = "Renamed Account" });
                WaitFor(() => MenuAccessor.Menu.NameText == "Renamed Account");

                Post("/stub/messages", new JObject { ["check_connection"] = true });
                WaitFor(() => State()["pulses"]![host] != null);

                Post("/stub/messages", new JObject { ["action"] = "retrieve_activity_log" });
                WaitFor(() => ((string?)State()["activity_logs"]![host]?["activity_log"])?.Contains("Retrieving content of activity log..") == true);

                // Counting first means log lines left by earlier tests do not matter.
                int checks = Count(Log(), "Checking for new version");
                // Only the message aimed at "dranetix" should start a check. After the wait, the
                // half-second sleep and the recount make a late second check fail the test too.
                Post("/stub/messages", new JObject { ["new_version_available"] = true, ["target_app"] = "another_app" });
                Post("/stub/messages", new JObject { ["new_version_available"] = true, ["target_app"] = "dranetix" });
                WaitFor(() => Count(Log(), "Checking for new version") == checks + 1);
                Thread.Sleep(500);
                Assert.Equal(checks + 1, Count(Log(), "Checking for new version"));
            }
            finally
            {
                clients.StopClients();
            }
        }

        [AvaloniaFact]
        public void WrongCredentialsAreReportedAsSuch()
        {
            var clients = new ClientHandler();
            clients.InitializeClients(WriteSettings(settings => settings.apiKey = "wrong-key"));
            try
            {
                WaitFor(() => Log().Contains("Unable to connect to server. API credentials are incorrect"));
                Assert.Contains("Printers could not be updated. Error: Invalid API credentials", Log());
            }
            finally
            {
                clients.StopClients();
            }
        }

        [AvaloniaFact]
        public void StoppingWhileTheSocketConnectsEndsTheThreadQuietly()
        {
            // The listener never answers the handshake, so the socket is still connecting at Stop.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint
            // below.
            listener.Start();
            var clients = new ClientHandler();
            clients.InitializeClients(WriteSettings(settings => settings.wsUrl = "ws://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port + "/websocket"));
            // The pause lets the connection attempt get under way. The later pause lets the thread
            // end before the listener goes. There is no assertion, so the test fails only if
            // something on this thread throws.
            Thread.Sleep(500);
            clients.StopClients();
            Thread.Sleep(1000);
            listener.Stop();
        }

        [Fact]
        public void ApiCallsGoThroughTheProxy()
        {
            // The address does not resolve, so only the proxy can answer.
            string apiUrl = "http://quasalin.invalid/api/public/v3/";
            // The .invalid top-level domain is reserved and never resolves, so the direct client
            // is expected to report success false instead of throwing.
            var direct = new QuasalinAPIClient(apiUrl, apiUrl, "demo", "demo-key", null, null, null);
            var proxied = new QuasalinAPIClient(apiUrl, apiUrl, "demo", "demo-key", Stub, "proxy-user", "proxy-password");

            Assert.False((bool)direct.GetAvailablePrintTests()["success"]!);
            var response = proxied.GetAvailablePrintTests();
            Assert.True((bool)response["success"]!);
            Assert.Contains("Shipment", response["print_tests"]!.Values<string>());
        }
    }
}
