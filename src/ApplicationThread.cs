using Newtonsoft.Json.Linq;
using dranetix.Services;
using dranetix.ViewModels;
using System.Collections.Concurrent;
using System.Threading;

namespace dranetix
{
    /// <summary>
    /// Parent class for print, file handler and websocket threads.
    /// Contains commond logic for all threads for starting and stopping
    /// </summary>
    public class ApplicationThread
    {
        protected bool active = false;
        protected Thread thread;
        protected ConcurrentQueue<JToken> printJobQueue;
        protected WebsocketClientHandler wsClient;
        protected QuasalinAPIClient apiClient;
        protected Settings settings;
        protected ActivityMenuViewModel activityMenu;
        protected PrintJobMenuViewModel printJobMenu;

        public bool Active
        {
            get
            {
                return active;
            }
            set
            {
                this.active = value;
            }
        }

        public void Start()
        {
            // Each thread reloads settings when it starts, so a restarted thread picks up the
            // latest saved file.
            settings = SettingsHandler<Settings>.Load("settings.json");
            activityMenu = MenuAccessor.ActivityMenu;
            printJobMenu = MenuAccessor.PrintJobMenu;
            active = true;
            // The thread is a background thread, so it does not keep the process alive at exit;
            // Stop only clears the flag and does not join.
            thread = new Thread(Work);
            thread.IsBackground = true;
            thread.Start(); 
        }

        /// <summary>
        /// Needs to be implemented by childs
        /// </summary>
        protected virtual void Work()
        {

        }

        /// <summary>
        /// Stops the current thread by setting active to false and letting the thread exit the while loop in the Work/Run function. 
        /// </summary>
        public virtual void Stop()
        {
            // Work loops should test active, so the thread ends at its next check rather than at
            // once.
            active = false;
            if (settings.debugMode)
            {
                // thread.Name is set inside Work, so it may still be null if Stop runs before Work
                // has begun.
                activityMenu.AddToActivityLog("Thread " + thread.Name + " has stopped.");
            }
        }
    }
}
