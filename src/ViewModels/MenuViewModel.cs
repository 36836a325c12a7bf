using dranetix.Services;

namespace dranetix.ViewModels
{
    public class MenuViewModel : ViewModelBase
    {
        private bool isOnline;
        private string nameText = "";
        private int selectedPage;

        /// <summary>
        /// The pages in menu order, with the language keys of their titles.
        /// </summary>
        public static readonly string[] PageKeys = { "activityLog", "printJobs", "printTest", "settings" };

        public bool IsOnline
        {
            get => isOnline;
            set => SetProperty(ref isOnline, value);
        }

        /// <summary>
        /// The account name the server sends.
        /// </summary>
        public string NameText
        {
            get => nameText;
            set => SetProperty(ref nameText, value);
        }

        /// <summary>
        /// Index into PageKeys of the page shown.
        /// </summary>
        public int SelectedPage
        {
            get => selectedPage;
            set
            {
                SetProperty(ref selectedPage, value);
                MenuAccessor.TopMenu.HeaderText = Localizer.Localizer.Instance[PageKeys[value]];
            }
        }

        public NotificationViewModel Notification => MenuAccessor.Notification;
    }
}
