/*
 * Avalonia control that asks for an API user and password, prefilled from settings.json. Saving
 * writes both values back to the file and hands the updated settings to the shared client handler.
 * It then hides the setup and pushes the new credentials into the other shared menus.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Diagnostics;
using System.IO.Compression;
using dranetix.Localizer;
using dranetix.Services;

namespace dranetix.Views
{
    partial class QuickSetup : UserControl
    {
        private Border border;
        private Button helpButton;
        private Button saveButton;
        private TextBox apiUserTextBox;
        private TextBox apiPasswordTextBox;
        private ClientHandler clientHandler;
        private Settings settings;

        public QuickSetup()
        {
            InitializeComponent();
            DataContext = MenuAccessor.QuickSetup;

            // The names must match the XAML; if one doesn't, FindControl returns null and the
            // Click subscriptions below throw.
            apiUserTextBox = this.FindControl<TextBox>("ApiUser");
            apiPasswordTextBox = this.FindControl<TextBox>("ApiPassword");
            helpButton = this.FindControl<Button>("Help");
            saveButton = this.FindControl<Button>("Save");
            border = this.FindControl<Border>("QuickSetupBorder");
                
            helpButton.Click += HelpButton_Click;
            saveButton.Click += SaveButton_Click;

            clientHandler = App.ClientHandler;
            settings = SettingsHandler<Settings>.Load("settings.json");
            apiUserTextBox.Text = settings.apiUser;
            apiPasswordTextBox.Text = settings.apiKey;

            if (OperatingSystem.IsMacOS())
            {
                border.CornerRadius = new CornerRadius(8);
            }
        }

        private void HelpButton_Click(object? sender, RoutedEventArgs e)
        {

            // Only an exact "en-US" gets the English page; any other value, such as "en-GB", gets
            // the Danish one.
            string helpAddress = Localizer.Localizer.Instance.Language == "en-US"
                ? "https://help.printclient.example/en/articles/print-client-installation-and-setup-guide"
                : "https://help.printclient.example/da/articles/print-client-installation-guide"; 

            // UseShellExecute lets the operating system open the address with its default handler.
            Process.Start(new ProcessStartInfo
            {
                FileName = helpAddress,
                UseShellExecute = true,
            });
        }

        private void SaveButton_Click(object? sender, RoutedEventArgs e)
        {
            // Reloading the file first keeps any other settings changed since construction; only
            // the two credential fields are overwritten.
            settings = SettingsHandler<Settings>.Load("settings.json");
            settings.apiUser = apiUserTextBox.Text;
            settings.apiKey = apiPasswordTextBox.Text;

            settings.Save("settings.json");
            clientHandler.ApplyClientsChanges(settings);
            this.IsVisible = false;

            MenuAccessor.MainWindow.DisplayQuickSetup = false;
            // Copies the saved credentials into the settings menu so it shows them straight away.
            MenuAccessor.SettingsMenu.ApiUser = settings.apiUser;
            MenuAccessor.SettingsMenu.ApiPassword = settings.apiKey;

            MenuAccessor.CalibrationMenu.GetPrintTests();


        }
    }
}
