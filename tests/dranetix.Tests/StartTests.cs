/*
 * Covers start-up: the window title, the quick setup that shows until credentials are saved,
 * minimizing on start-up, and the single-instance guard. It also provides OpenWindow, Find and
 * Click, which PageTests imports, to open a window on the shared MainWindow view model and drive
 * its named controls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using dranetix.Services;
using Xunit;
using static dranetix.Tests.TestSupport;

namespace dranetix.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Binds a new window to the shared MenuAccessor.MainWindow view model, so it shows the
        /// same state that tests change; the caller must close it.
        /// </summary>
        public static MainWindow OpenWindow()
        {
            var window = new MainWindow(VersionHandler.ClientVersion()) { DataContext = MenuAccessor.MainWindow };
            window.Show();
            return window;
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            // Searches the logical tree only; First throws if no control of that type has the
            // name, which fails the test with a clear error.
            return root.GetLogicalDescendants().OfType<T>().First(control => control.Name == name);
        }

        internal static void Click(Control root, string name)
        {
            // Raises ClickEvent straight on the named button so its click handling runs without
            // pointer input in the headless session.
            Find<Button>(root, name).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        [AvaloniaFact]
        public void StartShowsTitleAndQuickSetupUntilCredentialsAreSaved()
        {
            // The application's own window comes from the desktop lifetime that BuildAvaloniaApp
            // installs.
            var appWindow = ((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow!;
            Assert.Equal("Quasalin Print Client " + VersionHandler.ClientVersion(), appWindow.Title);
            // Clearing both credentials puts the window into quick setup.
            WriteSettings(settings => { settings.apiUser = null; settings.apiKey = null; });
            var window = OpenWindow();
            try
            {
                Assert.True(MenuAccessor.MainWindow.DisplayQuickSetup);

                Find<TextBox>(window, "ApiUser").Text = "demo";
                Find<TextBox>(window, "ApiPassword").Text = "demo-key";
                Click(window, "Save");

                var saved = Settings.Load();
                Assert.Equal(("demo", "demo-key"), (saved.apiUser, saved.apiKey));
                Assert.False(MenuAccessor.MainWindow.DisplayQuickSetup);
                Assert.NotNull(App.ClientHandler.ApiClient);
                // Saving credentials starts the clients, which then load the test labels from the
                // service.
                Assert.Contains("Shipment", MenuAccessor.CalibrationMenu.TestLabels);
            }
            finally
            {
                App.ClientHandler.StopClients();
                window.Close();
            }
        }

        [AvaloniaFact]
        public void MinimizeOnStartUpKeepsTheOpenedWindowMinimized()
        {
            // Both values run in the same process, so each window must read the setting when it
            // opens rather than keep the first value.
            foreach (bool minimize in new[] { true, false })
            {
                WriteSettings(settings => { settings.apiUser = null; settings.minimizeOnStartUp = minimize; });
                var window = OpenWindow();
                Assert.Equal(minimize ? WindowState.Minimized : WindowState.Normal, window.WindowState);
                window.Close();
            }
        }

        [Fact]
        public void ASecondStartWhileOneRunsDoesNothing()
        {
            bool secondRan = false, laterRan = false;
            // The nested call runs on another thread while the outer callback is still inside the
            // guard, so it must be turned away; the later call, after the outer one returns, must
            // run.
            SingleInstanceHelper.EnsureNotAlreadyRunning(() =>
            {
                var second = new Thread(() => SingleInstanceHelper.EnsureNotAlreadyRunning(() => secondRan = true));
                second.Start();
                second.Join();
            });
            SingleInstanceHelper.EnsureNotAlreadyRunning(() => laterRan = true);
            Assert.False(secondRan);
            Assert.True(laterRan);
        }
    }
}
