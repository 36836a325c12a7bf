using System.Collections.ObjectModel;

namespace dranetix.ViewModels
{
    public class SettingsMenuViewModel : ViewModelBase
    {
        private string? apiUser, apiPassword, proxyUrl, proxyUsername, proxyPassword;

        /// <summary>
        /// ApiPassword holds the API key.
        /// </summary>
        public string? ApiUser { get => apiUser; set => SetProperty(ref apiUser, value); }
        public string? ApiPassword { get => apiPassword; set => SetProperty(ref apiPassword, value); }
        public string? ProxyUrl { get => proxyUrl; set => SetProperty(ref proxyUrl, value); }
        public string? ProxyUsername { get => proxyUsername; set => SetProperty(ref proxyUsername, value); }
        public string? ProxyPassword { get => proxyPassword; set => SetProperty(ref proxyPassword, value); }

        /// <summary>
        /// Index 0 is en-US and index 1 da-DK, as the settings page maps them.
        /// </summary>
        public ObservableCollection<string> Languages { get; } = new ObservableCollection<string> { "English", "Dansk" };
    }
}
