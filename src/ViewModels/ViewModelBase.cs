using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia.Threading;

namespace dranetix.ViewModels
{
    /// <summary>
    /// Base of the view models: property-change notification, raised on the UI thread because the
    /// client's threads change the models too.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged(string? propertyName)
        {
            OnUIThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }

        /// <summary>
        /// Runs the action now on the UI thread, or posts it there from any other thread.
        /// </summary>
        public static void OnUIThread(Action action)
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.UIThread.Post(action);
            }
        }
    }
}
