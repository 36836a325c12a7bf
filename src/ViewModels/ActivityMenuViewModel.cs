using System.Collections.ObjectModel;
using Avalonia.Controls.Selection;

namespace dranetix.ViewModels
{
    public class ActivityMenuViewModel : ViewModelBase
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// Stamped log entries, newest first.
        /// </summary>
        public ObservableCollection<string> LogItems { get; } = new ObservableCollection<string>();

        public SelectionModel<string> Selection { get; } = new SelectionModel<string>();

        /// <summary>
        /// Stamps the text, keeps it in log.txt (and the daily log when persistentLog is on) and
        /// lists it on the activity log page. Called from every thread.
        /// </summary>
        public void AddToActivityLog(string text)
        {
            string entry = LogHandler.GenerateActivityLogText(text);
            lock (logLock)
            {
                LogHandler.Write(entry, "log.txt");
                if (SettingsAccessor.Settings.persistentLog)
                {
                    PersistentLogHandler.Write(new[] { entry });
                }
            }
            OnUIThread(() => LogItems.Insert(0, entry));
        }
    }
}
