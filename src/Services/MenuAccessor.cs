using dranetix.ViewModels;

namespace dranetix.Services
{
    /// <summary>
    /// The one instance of each view model, shared by the views, the threads and the handlers.
    /// They exist from the first use, before the window, so the threads can log at start-up.
    /// </summary>
    public static class MenuAccessor
    {
        public static MainWindowViewModel MainWindow { get; } = new MainWindowViewModel();
        public static MenuViewModel Menu { get; } = new MenuViewModel();
        public static TopMenuViewModel TopMenu { get; } = new TopMenuViewModel();
        public static NotificationViewModel Notification { get; } = new NotificationViewModel();
        public static ActivityMenuViewModel ActivityMenu { get; } = new ActivityMenuViewModel();
        public static PrintJobMenuViewModel PrintJobMenu { get; } = new PrintJobMenuViewModel();
        public static CalibrationMenuViewModel CalibrationMenu { get; } = new CalibrationMenuViewModel();
        public static SettingsMenuViewModel SettingsMenu { get; } = new SettingsMenuViewModel();
        public static QuickSetupViewModel QuickSetup { get; } = new QuickSetupViewModel();

        /// <summary>
        /// Window-time set-up: quick setup while the API user or key is missing, and the print
        /// test page's printers and test labels.
        /// </summary>
        public static void init()
        {
            var settings = SettingsHandler<Settings>.Load("settings.json");
            MainWindow.DisplayQuickSetup = string.IsNullOrEmpty(settings.apiUser) || string.IsNullOrEmpty(settings.apiKey);
            CalibrationMenu.LoadPrinters();
            CalibrationMenu.GetPrintTests();
        }
    }
}
