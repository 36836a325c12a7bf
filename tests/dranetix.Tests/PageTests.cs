using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using dranetix.Services;
using Newtonsoft.Json.Linq;
using Xunit;
using static dranetix.Tests.StartTests;
using static dranetix.Tests.TestSupport;

namespace dranetix.Tests
{
    public class PageTests
    {
        /// <summary>
        /// Reads the string from the language that is loaded when the assertion runs, so expected
        /// texts follow any language switch.
        /// </summary>
        private static string Text(string key) => Localizer.Localizer.Instance[key];

        [AvaloniaFact]
        public void ActivityLogListsNewestFirstAndKeepsTheFiles()
        {
            string logFile = Path.Combine(ClientFolder, "log.txt");
            // The 1200 old lines plus the two new entries make 1202 lines. The later check for
            // exactly 1000 lines, ending with the newest entry, shows the file is cut down to its
            // newest 1000.
            File.WriteAllLines(logFile, Enumerable.Range(1, 1200).Select(i => "old line " + i));

            MenuAccessor.ActivityMenu.AddToActivityLog("first entry");
            MenuAccessor.ActivityMenu.AddToActivityLog("second entry");

            // Index 0 holds the newest entry, stamped day-month-year and time, followed by a
            // colon.
            Assert.Matches(@"^\d\d-\d\d-\d{4} \d\d:\d\d:\d\d: second entry$", MenuAccessor.ActivityMenu.LogItems[0]);
            Assert.EndsWith(": first entry", MenuAccessor.ActivityMenu.LogItems[1]);
            var lines = File.ReadAllLines(logFile);
            Assert.Equal(1000, lines.Length);
            Assert.EndsWith(": second entry", lines[^1]);

            // The daily copy sits under Logs and is named after today's date in the same
            // day-month-year form; it is written because persistentLog was switched on for the
            // run.
            string daily = Path.Combine(ClientFolder, "Logs", "log_" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt");
            Assert.EndsWith(": second entry", File.ReadAllLines(daily)[^1]);
            // Asserts that no entry directly in DataFolder has a backslash in its name, so no path
            // joined with the wrong separator became a single file name.
            Assert.Empty(Directory.GetFileSystemEntries(DataFolder, "*\\*"));
        }

        [AvaloniaFact]
        public void PrintTestPagePrintsTheChosenTestLabelAndTheZplConfiguration()
        {
            App.ClientHandler.InitializeClients(WriteSettings());
            var window = OpenWindow();
            try
            {
                // Page index 2 is the print-test page, which the header text confirms.
                MenuAccessor.Menu.SelectedPage = 2;
                Assert.Equal(Text("printTest"), MenuAccessor.TopMenu.HeaderText);

                Click(window, "PrintTestPrintButton");
                // Clicking Print before anything is chosen must show the missing-selection error
                // as a visible notification.
                Assert.Equal((Text("printTestPrintErrorMissing"), true), (MenuAccessor.Notification.Message, MenuAccessor.Notification.Visible));

                // Snapshot of the captured jobs, so that only files printed after this point are
                // compared.
                var before = Captured();
                Find<ComboBox>(window, "PrintTestPrinterDropdown").SelectedItem = "LabelPrinter";
                Find<ComboBox>(window, "PrintTestLabelDropdown").SelectedItem = "Shipment";
                Find<ComboBox>(window, "PrintTestFormatDropdown").SelectedItem = "ZPL";
                Click(window, "PrintTestPrintButton");
                Assert.Equal(Text("printTestPrinted"), MenuAccessor.Notification.Message);
                Find<ComboBox>(window, "ConfigurationPrinterDropdown").SelectedItem = "LabelPrinter";
                Click(window, "ConfigurationPrintButton");
                Assert.Equal(Text("zplConfigurationPrinted"), MenuAccessor.Notification.Message);

                string labels = Path.Combine(AppContext.BaseDirectory, "labels");
                // Expects the raw Shipment label and then the ZPL setup file, in print order,
                // which shows both buttons send the files' contents unchanged.
                Assert.Equal(new[] { File.ReadAllText(Path.Combine(labels, "Shipment.zpl")), File.ReadAllText(Path.Combine(labels, "zpl_setup.zpl")) },
                    WaitForCaptured(before, 2));
            }
            finally
            {
                App.ClientHandler.StopClients();
                window.Close();
            }
        }

        [AvaloniaFact]
        public void SettingsPageSwitchesLanguageSavesAndUpdatesPrinters()
        {
            App.ClientHandler.InitializeClients(WriteSettings());
            var window = OpenWindow();
            try
            {
                // Page 3 is settings, and index 1 in the Language list loads da-DK, which the
                // Danish header and button text then confirm.
                MenuAccessor.Menu.SelectedPage = 3;
                Find<ComboBox>(window, "Language").SelectedIndex = 1;
                Assert.Equal("da-DK", Localizer.Localizer.Instance.Language);
                Assert.Equal("Indstillinger", MenuAccessor.TopMenu.HeaderText);
                Assert.Equal("Gem", Find<Button>(window, "Save").Content);

                Find<TextBox>(window, "ProxyUsername").Text = "proxy-user";
                Find<CheckBox>(window, "LaunchOnStartup").IsChecked = true;
                Find<CheckBox>(window, "MinimizeOnStartup").IsChecked = true;
                Click(window, "Save");
                // Reads the file back from disk, so the save really reached settings.json.
                var saved = Settings.Load();
                Assert.Equal(("da-DK", "proxy-user", true, true), (saved.locale, saved.proxyUsername, saved.openOnStartUp, saved.minimizeOnStartUp));
                Assert.Equal("Indstillingerne er gemt.", MenuAccessor.Notification.Message);
                // The running API client takes the new proxy username without a restart.
                Assert.Equal("proxy-user", App.ClientHandler.ApiClient.ProxyUsername);

                Click(window, "UpdatePrinters");
                Assert.Equal(Text("printersUpdated"), MenuAccessor.Notification.Message);
                Assert.Contains("LabelPrinter", (string)State()["printers"]![Environment.MachineName]!["printers"]!);
            }
            finally
            {
                // English is restored first so later tests comparing against Text keep matching,
                // and WriteSettings puts the default settings file back.
                Localizer.Localizer.Instance.LoadLanguage("en-US");
                App.ClientHandler.StopClients();
                window.Close();
                WriteSettings();
            }
        }

        [AvaloniaFact]
        public void UnknownLanguageFallsBackToEnglishAndTextsTakeTheirValues()
        {
            // de-DE has no translation here, so the localizer keeps en-US; Translate then fills
            // the version placeholder, giving "Version 9.9.9 is available."
            Localizer.Localizer.Instance.LoadLanguage("de-DE");
            Assert.Equal("en-US", Localizer.Localizer.Instance.Language);
            Assert.Equal("Version 9.9.9 is available. Click here to update.",
                Localizer.Localizer.Instance.Translate("updateAvailable", new JObject { ["version"] = "9.9.9" }));
        }
    }
}
