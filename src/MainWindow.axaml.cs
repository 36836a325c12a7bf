using System;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Immutable;
using dranetix.Services;
using dranetix.ViewModels;

namespace dranetix;
public partial class MainWindow : Window
{
    private Settings settings;

    private Border desktopBorder;

    /// <summary>
    /// Sets the window title to include the version string and initialises the shared menu
    /// accessors before anything uses them.
    /// </summary>
    public MainWindow(string version) : this()
    {
        Title = $"Quasalin Print Client {version}";
        MenuAccessor.init();
    }

    public MainWindow()
    {
        InitializeComponent();
        settings = SettingsHandler<Settings>.Load("settings.json");

        // The window stays minimized until the user opens it.
        if (settings.minimizeOnStartUp)
        {
            // Minimize the window on startup if the setting is set.
            if (Avalonia.Application.Current.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime)
                WindowState = WindowState.Minimized;
        }

        // Setup border for macOS (and Linux) temporarily to make it look good, until we find a more robust solution.
        desktopBorder = this.FindControl<Border>("DesktopBorder");

        // The axaml defaults to NoChrome with an extended client area; macOS and Linux switch back
        // to system chrome instead.
        if (OperatingSystem.IsMacOS() || OperatingSystem.IsLinux())
        {
            ExtendClientAreaChromeHints = Avalonia.Platform.ExtendClientAreaChromeHints.PreferSystemChrome;
            ExtendClientAreaToDecorationsHint = false;
            // Radius order is top-left, top-right, bottom-right, bottom-left, so only the
            // bottom-right corner rounds, by 9.
            desktopBorder.CornerRadius= new Avalonia.CornerRadius(0, 0, 9, 0);
        }
        else
        {
            // Removes default windows border.
            ExtendClientAreaChromeHints = Avalonia.Platform.ExtendClientAreaChromeHints.NoChrome;
            ExtendClientAreaToDecorationsHint = true;
        }
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e); // Call base to ensure default behavior

        // The platform shows a window normal whatever state was set before it opened, so the
        // minimize from start-up is applied again now.
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
            WindowState = WindowState.Minimized;
        }
    }

    public void minimize()
    {
        WindowState = WindowState.Minimized;
    }
}
