/*
 * Avalonia user control whose bindings take their data from MenuAccessor.PrintJobMenu.
 */
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using dranetix.Services;

namespace dranetix.Views;

internal partial class PrintJobMenu : UserControl
{
    public PrintJobMenu()
    {
        InitializeComponent();
        // Assigned after InitializeComponent, once the XAML controls exist.
        DataContext = MenuAccessor.PrintJobMenu;
   
    }
}
