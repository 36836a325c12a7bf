namespace dranetix.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        private bool displayQuickSetup;

        /// <summary>
        /// Quick setup covers the window while the API user or key is missing.
        /// </summary>
        public bool DisplayQuickSetup
        {
            get => displayQuickSetup;
            set => SetProperty(ref displayQuickSetup, value);
        }

        /// <summary>
        /// Windows has no window chrome, so the window draws its own minimize and close buttons.
        /// </summary>
        public bool IsWindows => OperatingSystem.IsWindows();
    }
}
