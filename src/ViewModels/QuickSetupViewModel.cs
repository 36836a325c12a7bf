namespace dranetix.ViewModels
{
    /// <summary>
    /// QuickSetup's data context; its fields are read and written by the view itself.
    /// </summary>
    public class QuickSetupViewModel : ViewModelBase
    {
    }
}
