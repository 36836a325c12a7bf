/*
 * A settings panel that reads stored options from settings.json, shows them, and writes them back
 * when Save is clicked. The constructor finds the controls by name, wires their handlers, sets the
 * language dropdown from the current localizer language, and then fills the fields. Picking a
 * language switches the localizer at once, but it is stored only on the next save. Saving writes
 * the control values to the file, updates startup registration on Windows or macOS, passes the
 * settings to the clients, re-fetches calibration print tests and shows a notification.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using dranetix.Localizer;
using dranetix.Services;
using dranetix.ViewModels;

namespace dranetix.Views;

internal partial class SettingsMenu : UserControl
{
    private CheckBox launchOnStartupCheckBox = null!;
    private CheckBox minimizeOnStartupCheckBox = null!;
    private ComboBox languageDropdown = null!;
    private Button updatePrintersButton = null!;
    private Button saveButton = null!;

    private TextBox apiUserTextBox = null!;
    private TextBox apiPasswordTextBox = null!;
    private TextBox proxyUrl = null!;
    private TextBox proxyUsername = null!;
    private TextBox proxyPassword = null!;

    /// <summary>
    /// Loaded once in the constructor and replaced by a fresh load on every save.
    /// </summary>
    private Settings settings = null!;
    private ClientHandler clientHandler = null!;

    /// <summary>
    /// Shared view model that backs the text fields; FillSettingsFields writes to it rather than to
    /// the text boxes.
    /// </summary>
    private SettingsMenuViewModel settingMenu = null!;

    public SettingsMenu()
    {
        InitializeComponent();
        settingMenu = MenuAccessor.SettingsMenu;
        DataContext = settingMenu;

        // Must be loaded before FillSettingsFields runs at the end of the constructor.
        settings = SettingsHandler<Settings>.Load("settings.json");
        launchOnStartupCheckBox = this.FindControl<CheckBox>("LaunchOnStartup")!;
        minimizeOnStartupCheckBox = this.FindControl<CheckBox>("MinimizeOnStartup")!;

        apiUserTextBox = this.FindControl<TextBox>("ApiUser")!;
        apiPasswordTextBox = this.FindControl<TextBox>("ApiPassword")!;
        proxyUrl = this.FindControl<TextBox>("ProxyUrl")!;
        proxyUsername = this.FindControl<TextBox>("ProxyUsername")!;
        proxyPassword = this.FindControl<TextBox>("ProxyPassword")!;

        saveButton = this.FindControl<Button>("Save")!;
        updatePrintersButton = this.FindControl<Button>("UpdatePrinters")!;
        languageDropdown = this.FindControl<ComboBox>("Language")!;

        saveButton!.Click += SaveButton_Click;
        updatePrintersButton!.Click += UpdatePrintersButton_Click;
        languageDropdown.SelectionChanged += LanguageDropdown_SelectionChanged;

        clientHandler = App.ClientHandler;

        // Index 1 is Danish; any other language keeps the dropdown's initial selection. The
        // handler is already attached here, so a change of index also runs
        // LanguageDropdown_SelectionChanged.
        if (Localizer.Localizer.Instance.Language == "da-DK")
            languageDropdown.SelectedIndex = 1;

        FillSettingsFields();
    }

    private void LanguageDropdown_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Index 0 maps to en-US, and every other result, including -1 or a null sender, maps to
        // da-DK.
        var language = (sender as ComboBox)?.SelectedIndex == 0 ? "en-US" : "da-DK";
        Localizer.Localizer.Instance.LoadLanguage(language);
        // The top header is re-read so it shows the settings title in the new language.
        MenuAccessor.TopMenu.HeaderText = Localizer.Localizer.Instance["settings"];
    }

    private void UpdatePrintersButton_Click(object? sender, RoutedEventArgs e)
    {
        var apiResponse = clientHandler.ApiClient.UpdatePrinters();
        // A false "success" value takes the failure path, whose notification passes true as the
        // second argument; the success path passes false.
        if (!(bool)apiResponse["success"]!)
        {
            MenuAccessor.Notification.Show(Localizer.Localizer.Instance["printersUpdateFailed"], true, 4);
            return;
        }

        MenuAccessor.Notification.Show(Localizer.Localizer.Instance["printersUpdated"], false, 4);
    }

    private void SaveButton_Click(object? sender, RoutedEventArgs e)
    {
        // Reloading first keeps any stored fields this panel does not edit.
        settings = SettingsHandler<Settings>.Load("settings.json");

        settings.apiUser = apiUserTextBox.Text;
        settings.apiKey = apiPasswordTextBox.Text;
        settings.proxyUrl = proxyUrl.Text;
        settings.proxyUsername = proxyUsername.Text;
        settings.proxyPassword = proxyPassword.Text;
        // The language comes from the localizer, so a dropdown change is persisted only here.
        settings.locale = Localizer.Localizer.Instance.Language;
        settings.openOnStartUp = launchOnStartupCheckBox.IsChecked!.Value;
        settings.minimizeOnStartUp = minimizeOnStartupCheckBox.IsChecked!.Value;

        settings.Save("settings.json");

        // On other platforms the startup flag is saved, but no registration is changed.
        if (OperatingSystem.IsWindows())
        {
            if (launchOnStartupCheckBox.IsChecked!.Value)
                WindowsActions.AddApplicationToStartup();
            else
                WindowsActions.RemoveApplicationFromStartup();
        }
        else if (OperatingSystem.IsMacOS())
        {
            if (launchOnStartupCheckBox.IsChecked!.Value)
                MacOsActions.AddApplicationToStartup();
            else
                MacOsActions.RemoveApplicationFromStartup();
        }

        // The clients receive the settings only after they have been written to disk.
        clientHandler.ApplyClientsChanges(settings);

        // Runs after the clients are updated with the new settings.
        MenuAccessor.CalibrationMenu.GetPrintTests();

        MenuAccessor.Notification.Show(Localizer.Localizer.Instance["settingsUpdated"], false, 4);
    }

    private void FillSettingsFields()
    {
        // The ApiPassword property holds apiKey.
        settingMenu.ApiUser = settings.apiUser;
        settingMenu.ApiPassword = settings.apiKey;
        settingMenu.ProxyUrl = settings.proxyUrl;
        settingMenu.ProxyUsername = settings.proxyUsername;
        settingMenu.ProxyPassword = settings.proxyPassword;
        
        // The check boxes are set directly, not through the view model.
        launchOnStartupCheckBox.IsChecked = settings.openOnStartUp;
        minimizeOnStartupCheckBox.IsChecked = settings.minimizeOnStartUp;
    }
}
