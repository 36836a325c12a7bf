/*
 * Code-behind for a calibration view that offers two print actions: a test label print and a
 * printer configuration print. The constructor binds the view to the shared
 * MenuAccessor.CalibrationMenu view model and wires both buttons to their handlers. Each handler
 * reads its dropdown selections and shows a localized error if any is empty. Otherwise it asks the
 * API client for a JSON job, writes the chosen printer name into the job's "print_test" object and
 * puts that object on the shared print job queue. When no API client exists, a click does nothing
 * and shows no message.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Newtonsoft.Json.Linq;
using dranetix.Localizer;
using dranetix.Services;
using dranetix.ViewModels;
using System;

namespace dranetix.Views
{
    partial class CalibrationMenu : UserControl
    {
        /// <summary>
        /// These are nullable because FindControl returns null when no control has the given name;
        /// the handlers dereference them with "!" and rely on the XAML defining every name.
        /// </summary>
        private ComboBox? printTestPrinterDropdown, printTestLabelDropdown, printTestFormatDropdown,
            configurationPrinterDropdown;
        private Button? printTestPrintButton, configurationPrintButton;
        private CalibrationMenuViewModel calibrationMenu;

        public CalibrationMenu()
        {
            // Must run before the FindControl lookups below, since the named controls only exist
            // once the XAML has loaded.
            InitializeComponent();

            DataContext = MenuAccessor.CalibrationMenu;

            // find elements
            printTestPrinterDropdown = this.FindControl<ComboBox>("PrintTestPrinterDropdown");
            printTestLabelDropdown = this.FindControl<ComboBox>("PrintTestLabelDropdown");
            printTestFormatDropdown = this.FindControl<ComboBox>("PrintTestFormatDropdown");
            configurationPrinterDropdown = this.FindControl<ComboBox>("ConfigurationPrinterDropdown");
            printTestPrintButton = this.FindControl<Button>("PrintTestPrintButton");
            configurationPrintButton = this.FindControl<Button>("ConfigurationPrintButton");

            // register events
            printTestPrintButton!.Click += PrintTestPrintButton_Click;
            configurationPrintButton!.Click += ConfigurationPrintButton_Click;

            calibrationMenu = MenuAccessor.CalibrationMenu;
        }

        private void ConfigurationPrintButton_Click(object? sender, RoutedEventArgs e)
        {
            // The cast expects string items; with nothing selected SelectedItem is null, and the
            // check below rejects that.
            string? selectedPrinterName = (string?)configurationPrinterDropdown!.SelectedItem;

            // check form
            if (string.IsNullOrEmpty(selectedPrinterName))
            {
                MenuAccessor.Notification.Show(Localizer.Localizer.Instance["zplConfigurationPrinErrorMissing"],
                    isError: true);
                return;
            }

            // fetch the print configuration and print it
            if (App.ClientHandler.ApiClient != null)
            {
                JObject clientPrintConfiguration = App.ClientHandler.ApiClient!.GetPrintConfiguration();

                // The job is queued only when the response's success flag is true.
                if ((bool)clientPrintConfiguration["success"]!)
                {
                    // This edits the response in place, so the printer picked in the form replaces
                    // any printer name the server sent.
                    clientPrintConfiguration["print_test"]!["printer_name"] = selectedPrinterName;
                    // Only the "print_test" object goes on the queue, not the whole response with
                    // its success flag.
                    App.ClientHandler.PrintJobQueue.Enqueue(clientPrintConfiguration["print_test"]);

                    MenuAccessor.Notification.Show(Localizer.Localizer.Instance["zplConfigurationPrinted"],
                        isError: false);
                }
                else
                {
                    MenuAccessor.Notification.Show(Localizer.Localizer.Instance["zplConfigurationPrintError"],
                        isError: true);
                }
            }
        }

        private void PrintTestPrintButton_Click(object? sender, RoutedEventArgs e)
        {
            string? selectedPrinterName = (string?)printTestPrinterDropdown!.SelectedItem;
            string? selectedLabelName = (string?)printTestLabelDropdown!.SelectedItem;
            string? selectedLabelFormat = (string?)printTestFormatDropdown!.SelectedItem;

            // check form
            if (string.IsNullOrEmpty(selectedPrinterName) || string.IsNullOrEmpty(selectedLabelName)
                || string.IsNullOrEmpty(selectedLabelFormat))
            {
                MenuAccessor.Notification.Show(Localizer.Localizer.Instance["printTestPrintErrorMissing"],
                    isError: true);
                return;
            }

            // fetch the print test
            if (App.ClientHandler.ApiClient != null)
            {
                // The format is lowercased before the request, so a selection of "ZPL" is sent as
                // "zpl".
                JObject clientPrintTest = App.ClientHandler.ApiClient.GetPrintTest(selectedLabelName,
                    selectedLabelFormat.ToLower()!);

                if ((bool)clientPrintTest["success"]!)
                {
                    // As with the configuration print, the form's printer overrides the server's
                    // and only the "print_test" object is queued.
                    clientPrintTest["print_test"]!["printer_name"] = selectedPrinterName;
                    App.ClientHandler.PrintJobQueue.Enqueue(clientPrintTest["print_test"]);

                    MenuAccessor.Notification.Show(Localizer.Localizer.Instance["printTestPrinted"],
                        isError: false);
                }
                else
                {
                    MenuAccessor.Notification.Show(Localizer.Localizer.Instance["printTestPrintError"],
                        isError: true);
                }
            }
        }
    }
}
