using System.Collections.ObjectModel;
using System.Drawing.Printing;
using dranetix.Services;

namespace dranetix.ViewModels
{
    public class CalibrationMenuViewModel : ViewModelBase
    {
        public ObservableCollection<string> Printers { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> TestLabels { get; } = new ObservableCollection<string>();

        /// <summary>
        /// The view sends the chosen format in lower case.
        /// </summary>
        public ObservableCollection<string> Formats { get; } = new ObservableCollection<string> { "PDF", "ZPL" };

        /// <summary>
        /// Lists the printers installed on this machine.
        /// </summary>
        public void LoadPrinters()
        {
            Printers.Clear();
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                Printers.Add(printer);
            }
        }

        /// <summary>
        /// Reloads the names of the test labels from the API; without an API client, nothing.
        /// </summary>
        public void GetPrintTests()
        {
            var apiClient = App.ClientHandler.ApiClient;
            if (apiClient == null)
            {
                return;
            }

            var response = apiClient.GetAvailablePrintTests();
            TestLabels.Clear();
            if (!(bool)response["success"]!)
            {
                MenuAccessor.ActivityMenu.AddToActivityLog("Print tests could not be retrieved. Error: " + response["error"]?.ToString());
                return;
            }

            foreach (var printTest in response["print_tests"]!)
            {
                TestLabels.Add((string)printTest!);
            }
        }
    }
}
