/*
 * Avalonia user control that binds its markup to the menu object from MenuAccessor.ActivityMenu.
 */
using Avalonia.Controls;
using dranetix.Services;


namespace dranetix.Views;

internal partial class ActivityMenu : UserControl
{
    public ActivityMenu()
    {
        InitializeComponent();
        DataContext = MenuAccessor.ActivityMenu;
    }
}
