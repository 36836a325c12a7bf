using System.Diagnostics;

namespace dranetix
{
    /// <summary>
    /// Base for objects that time out. The stopwatch only runs after StartExpire or RestartExpire,
    /// and nothing counts as expired until then.
    /// </summary>
    public abstract class ExpirationObject
    {
        private Stopwatch stopWatch = new Stopwatch();
        protected int expireTime;
        private bool expireActive = false;

        public bool ExpireActive
        {
            get
            {
                return expireActive;
            }
            set
            {
                this.expireActive = value;
            }
        }

        /// <summary>
        /// Checks to see if the object has expired
        /// </summary>
        /// <returns></returns>
        public bool Expired()
        {
            // An inactive object never expires, however long its stopwatch has run.
            if (!expireActive)
            {
                return false;
            }
            // Strictly greater, so an object is still live at exactly expireTime milliseconds.
            return stopWatch.ElapsedMilliseconds > expireTime;
        }

        /// <summary>
        /// Starts the expiration process by initializing the process that represents the timing of the current running process.
        /// The expireActive is toggled to true and ElapsedMilliseconds is initialized
        /// </summary>
        public void StartExpire()
        {
            expireActive = true;
            // Start does not reset, so a second call keeps counting from the earlier elapsed time;
            // RestartExpire resets it.
            stopWatch.Start();
        }

        /// <summary>
        /// Restarts the the timing of the current running process.
        /// The expireActive is toggled to true
        /// </summary>
        public void RestartExpire()
        {
            expireActive = true;
            stopWatch.Restart();
        }

        public long ElapsedTime()
        {
            return stopWatch.ElapsedMilliseconds;
        }
    }
}
