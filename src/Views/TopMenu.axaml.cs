using Avalonia.Controls;
using dranetix.Services;

namespace dranetix.Views;

/// <summary>
/// The header above the page with the page's title.
/// </summary>
internal partial class TopMenu : UserControl
{
    public TopMenu()
    {
        InitializeComponent();
        DataContext = MenuAccessor.TopMenu;
    }
}
