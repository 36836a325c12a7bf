using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using dranetix.Services;
using dranetix.ViewModels;

namespace dranetix;
public partial class MainWindow : Window
{
    /// <summary>
    /// Sets the window title to include the version string and initialises the shared menu
    /// accessors before anything uses them.
    /// </summary>
    public MainWindow(string version)
    {
        InitializeComponent();
        Title = $"Quasalin Print Client {version}";
        MenuAccessor.init();
    }

    public void minimize()
    {
    }
}
