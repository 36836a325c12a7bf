/*
 * Keeps the print job page's two name lists, printed and queued. Every change goes through
 * OnUIThread because callers such as MessageProcessor's MoveOn run on worker threads, and the
 * bound collections may only change on the UI thread.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls.Selection;

namespace dranetix.ViewModels
{
    public class PrintJobMenuViewModel : ViewModelBase
    {
        /// <summary>
        /// Names of the printed jobs.
        /// </summary>
        public ObservableCollection<string> PrintJobs { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Names of the jobs waiting for the printer.
        /// </summary>
        public ObservableCollection<string> QueuedPrintJobs { get; } = new ObservableCollection<string>();

        public SelectionModel<string> Selection { get; } = new SelectionModel<string>();
        public SelectionModel<string> QSelection { get; } = new SelectionModel<string>();

        public void AddToPrintJobLog(string name)
        {
            OnUIThread(() => PrintJobs.Add(name));
        }

        public void AddToQueuedPrintJobLog(string name)
        {
            OnUIThread(() => QueuedPrintJobs.Add(name));
        }

        public void RemoveFromQueuedPrintJobLog(string name)
        {
            // Removes only the first matching name, so when two queued jobs share a display name,
            // one entry stays listed.
            OnUIThread(() => QueuedPrintJobs.Remove(name));
        }
    }
}
