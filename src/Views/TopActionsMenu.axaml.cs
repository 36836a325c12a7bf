using Avalonia.Controls;

namespace dranetix.Views;

/// <summary>
/// Minimize and close for Windows, where the window has no chrome. It keeps the window's data
/// context, which decides whether it shows.
/// </summary>
internal partial class TopActionsMenu : UserControl
{
    public TopActionsMenu()
    {
        InitializeComponent();
        this.FindControl<Button>("Minimize")!.Click += (sender, e) => (TopLevel.GetTopLevel(this) as MainWindow)?.minimize();
        this.FindControl<Button>("Close")!.Click += (sender, e) => (TopLevel.GetTopLevel(this) as Window)?.Close();
    }
}
