namespace dranetix.ViewModels
{
    /// <summary>
    /// What a click on the notice does.
    /// </summary>
    public enum NotificationClickAction
    {
        None,
        Error,
        Update,
    }

    public class NotificationViewModel : ViewModelBase
    {
        private string message = "";
        private bool isError;
        private bool visible;
        private NotificationClickAction clickAction;
        private int shownCount;

        public string Message { get => message; private set => SetProperty(ref message, value); }
        public bool IsError { get => isError; private set => SetProperty(ref isError, value); }
        public bool Visible { get => visible; private set => SetProperty(ref visible, value); }
        public NotificationClickAction ClickAction { get => clickAction; private set => SetProperty(ref clickAction, value); }

        /// <summary>
        /// Shows a notice that hides itself after the given seconds, unless another replaced it.
        /// </summary>
        public void Show(string message, bool isError, int seconds = 4)
        {
            int shown = Display(message, isError, NotificationClickAction.None);
            Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(_ =>
            {
                if (shownCount == shown)
                {
                    RemoveNotification();
                }
            });
        }

        /// <summary>
        /// Shows a notice that stays until it is clicked or removed.
        /// </summary>
        public void ShowPermanent(string message, NotificationClickAction action)
        {
            Display(message, action == NotificationClickAction.Error, action);
        }

        public void RemoveNotification()
        {
            Interlocked.Increment(ref shownCount);
            Visible = false;
            ClickAction = NotificationClickAction.None;
        }

        /// <summary>
        /// An update notice downloads and installs the update off the UI thread; any other notice
        /// closes.
        /// </summary>
        public void Click()
        {
            if (ClickAction == NotificationClickAction.Update)
            {
                Task.Run(() =>
                {
                    var updateHandler = new UpdateHandler();
                    if (updateHandler.RetrieveAndSetRemoteData())
                    {
                        updateHandler.DownloadUpdate();
                    }
                });
                return;
            }
            RemoveNotification();
        }

        private int Display(string message, bool isError, NotificationClickAction action)
        {
            int shown = Interlocked.Increment(ref shownCount);
            Message = message;
            IsError = isError;
            ClickAction = action;
            Visible = true;
            return shown;
        }
    }
}
