using Avalonia.Controls;
using Avalonia.Interactivity;
using dranetix.Services;

namespace dranetix.Views;

/// <summary>
/// The left column: account, connection state, one entry per page and the notice. The chosen
/// page shows to the right.
/// </summary>
internal partial class Menu : UserControl
{
    private readonly Func<Control>[] pageFactories =
    {
        () => new ActivityMenu(), () => new PrintJobMenu(), () => new CalibrationMenu(), () => new SettingsMenu(),
    };
    private readonly Control?[] pages = new Control?[4];
    private ContentControl pageHost;

    public Menu()
    {
        InitializeComponent();
        DataContext = MenuAccessor.Menu;
        pageHost = this.FindControl<ContentControl>("Page")!;
        this.FindControl<Button>("Notification")!.Click += (sender, e) => MenuAccessor.Notification.Click();
        var pageList = this.FindControl<ListBox>("Pages")!;
        pageList.SelectionChanged += (sender, e) => ShowPage(pageList.SelectedIndex);
        // Setting the page again sets the header to its title in the loaded language.
        MenuAccessor.Menu.SelectedPage = MenuAccessor.Menu.SelectedPage;
        ShowPage(MenuAccessor.Menu.SelectedPage);
    }

    private void ShowPage(int index)
    {
        if (index < 0)
        {
            return;
        }
        // A page is made when first shown, so the settings page sets the header to its own title.
        pageHost.Content = pages[index] ??= pageFactories[index]();
    }
}
