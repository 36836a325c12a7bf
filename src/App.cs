using Avalonia;
using Avalonia.Markup.Xaml;
using dranetix.Services;
using dranetix.ViewModels;

namespace dranetix;

public partial class App : Application
{
    /// <summary>
    /// Loads the XAML markup for the application object, which must happen before any styles or
    /// resources are used.
    /// </summary>
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
