/*
 * Starts the desktop app and prepares its services before the first window appears. Main hands app
 * startup to a callback, and Avalonia then calls Initialize and OnFrameworkInitializationCompleted
 * on App. Startup loads settings.json, sets up clients on the shared static ClientHandler and
 * loads a UI language. Only then does it create the main window.
 */
using System;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Themes.Simple;
using Newtonsoft.Json;
using dranetix.Services;
using dranetix.Localizer;

namespace dranetix
{
    public partial class App : Application
    {
        /// <summary>
        /// Built when the type first loads, but its clients are only set up once
        /// InitializeBackgroundProcesses runs.
        /// </summary>
        private static ClientHandler clientHandler = new ClientHandler();
        private Settings settings;
        public static ClientHandler ClientHandler => clientHandler;

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Runs before MainWindow is constructed, so clients and language are ready when the
            // window is built.
            InitializeBackgroundProcesses();

            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = new MainWindow(VersionHandler.ClientVersion())
                {
                    DataContext = MenuAccessor.MainWindow,
                };
            }

            base.OnFrameworkInitializationCompleted();
        }

        private void InitializeBackgroundProcesses()
        {
            // Must come first, since both following steps read these settings.
            settings = SettingsHandler<Settings>.Load("settings.json");
            InitializeHandlers();
            var language = DetermineOSLanguage(settings);
            Localizer.Localizer.Instance.LoadLanguage(language);
        }

        private void InitializeHandlers()
        {
            clientHandler.InitializeClients(settings);
        }

        /// <summary>
        /// A saved locale wins, then the macOS user locale; otherwise a culture name containing
        /// "da" (e.g. "da-DK") gives "da-DK", and anything else (e.g. "en-GB") gives "en-US".
        /// </summary>
        private string DetermineOSLanguage(Settings settings)
        {
            string languageCode = settings.locale;
            if (!string.IsNullOrEmpty(languageCode)) return languageCode;
            if (OperatingSystem.IsMacOS())
            {
                return MacOsActions.RetrieveUserLocale();
            }
            return Thread.CurrentThread.CurrentCulture.Name.Contains("da") ? "da-DK" : "en-US";
        }
    }

    class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The app is built and started only inside this callback.
            SingleInstanceHelper.EnsureNotAlreadyRunning(() =>
                    BuildAvaloniaApp()
                        .StartWithClassicDesktopLifetime(args));
        }

        // Avalonia configuration, don't remove; also used by visual designer.
        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .LogToTrace();
    }
}
