using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using dranetix;
using dranetix.Services;
using Newtonsoft.Json.Linq;
using QuasalinServer;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(dranetix.Tests.TestSupport))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace dranetix.Tests
{
    /// <summary>
    /// The client runs against a data folder of its own, the service stand-in in this process and
    /// the CUPS printer stand-in (stubs/cups/setup.sh) whose jobs land in CAPTURE_DIR.
    /// </summary>
    public static class TestSupport
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "dranetix-tests-" + Environment.ProcessId);
        public static readonly string ClientFolder = Path.Combine(DataFolder, "Quasalin");
        public static readonly string CaptureFolder = Path.Combine(Environment.GetEnvironmentVariable("CAPTURE_DIR") ?? "/tmp/quasalin-capture", "LabelPrinter");
        private static readonly HttpClient http = new HttpClient();
        private static readonly Lazy<string> stub = new Lazy<string>(() =>
        {
            var app = StubServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--apiUser", "demo", "--apiKey", "demo-key", "--Logging:LogLevel:Default=Warning" });
            app.StartAsync().Wait();
            return "http://localhost:" + new Uri(app.Urls.First()).Port;
        });

        public static string Stub => stub.Value;

        /// <summary>
        /// Runs before any test: the client's folder is a new one, and persistentLog is on for the
        /// run (the client reads that setting once per process).
        /// </summary>
        [ModuleInitializer]
        public static void Initialize()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            Directory.CreateDirectory(ClientFolder);
            File.WriteAllText(Path.Combine(ClientFolder, "settings.json"), "{\"persistentLog\": true}");
            _ = SettingsAccessor.Settings;
            File.Delete(Path.Combine(ClientFolder, "settings.json"));
        }

        /// <summary>
        /// The app runs with the desktop lifetime it has when started, so App opens its window and
        /// MainWindow minimizes. The headless session fixes the lifetime to none before App's
        /// start-up, so the test writes the field itself (the one use of reflection here).
        /// </summary>
        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = true })
            .AfterSetup(builder => typeof(Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!
                .SetValue(builder.Instance, new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown }));

        /// <summary>
        /// Writes settings.json pointing at the stand-in with valid credentials, as changed.
        /// </summary>
        public static Settings WriteSettings(Action<Settings>? change = null)
        {
            var settings = new Settings
            {
                apiUser = "demo",
                apiKey = "demo-key",
                apiUrl = Stub + "/api/public/v3/",
                psUrl = Stub + "/ps/api/",
                wsUrl = Stub.Replace("http", "ws") + "/websocket",
                psDomain = "localhost",
            };
            change?.Invoke(settings);
            settings.Save(Path.Combine(ClientFolder, "settings.json"));
            return settings;
        }

        /// <summary>
        /// Starts the clients as App does and waits until they have asked for their pending jobs.
        /// </summary>
        public static ClientHandler StartClients(ClientHandler clientHandler, Settings settings)
        {
            Func<int> requests = () => (int?)State()["print_job_requests"]![Environment.MachineName] ?? 0;
            int before = requests();
            clientHandler.InitializeClients(settings);
            WaitFor(() => requests() > before);
            return clientHandler;
        }

        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Dispatcher.UIThread.RunJobs();
                Assert.True(DateTime.Now < end, "Timed out waiting");
                Thread.Sleep(100);
            }
            Dispatcher.UIThread.RunJobs();
        }

        public static JObject Post(string path, JObject body)
        {
            var response = http.PostAsync(Stub + path, new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result;
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        public static JObject State() => JObject.Parse(http.GetStringAsync(Stub + "/stub/state").Result);

        public static string Log()
        {
            if (!File.Exists(Path.Combine(ClientFolder, "log.txt")))
            {
                return "";
            }
            using var reader = new StreamReader(new FileStream(Path.Combine(ClientFolder, "log.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd();
        }

        public static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        public static string[] Captured() => Directory.GetFiles(CaptureFolder, "job-*").Where(f => !f.EndsWith(".tmp")).ToArray();

        /// <summary>
        /// Waits for the printer stand-in to hold the given number of jobs more than before, and
        /// answers their contents in print order.
        /// </summary>
        public static string[] WaitForCaptured(string[] before, int count)
        {
            WaitFor(() => Captured().Except(before).Count() >= count);
            return Captured().Except(before).OrderBy(f => int.Parse(f.Split('-').Last())).Select(File.ReadAllText).ToArray();
        }
    }
}
