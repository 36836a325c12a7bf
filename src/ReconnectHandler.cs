using System;
using System.Threading;

namespace dranetix
{
    /// <summary>
    /// Handles attempts and limitations for sustaining websocket connection
    /// </summary>
    internal class ReconnectHandler
    {
        /// <summary>
        /// The lock is static, so every instance shares one monitor and a pulse from StopConnection
        /// reaches any waiter.
        /// </summary>
        private static object ConnectionLock = new object();

        private int retryLimit = 10;
        private int retryCount;
        /// <summary>
        /// Wait times are in minutes: 0.15 min is 9 seconds before the limit is reached, and 5 min
        /// after it.
        /// </summary>
        private float shortWaitTime = 0.15f;
        private float longWaitTime = 5;
        private bool firstConnect = true;
        
        private WebsocketThread thread;

        public bool FirstConnect { get => firstConnect; set => firstConnect = value; }
        public int RetryCount { get => retryCount; set => retryCount = value; }

        public ReconnectHandler(WebsocketThread thread)
        {
            this.thread = thread;
        }

        /// <summary>
        /// Locks a reconnect attempt for a set interval, to not overflow the reconnect attempts
        /// </summary>
        public void LockConnection()
        {
            lock(ConnectionLock)
            {
                float interval = RetryLimitReached() ? longWaitTime : shortWaitTime;
                // Waits the full interval unless StopConnection pulses the monitor, and not at all
                // once it has stopped the thread. The third argument is the exitContext flag and
                // does not stop the wait.
                if (thread.Active)
                    Monitor.Wait(ConnectionLock, TimeSpan.FromMinutes(interval), !thread.Active);
            }
        }
        /// <summary>
        /// Checks if attempt limit has been reached
        /// </summary>
        /// <returns></returns>
        public bool RetryLimitReached()
        {
            // With a limit of 10, the tenth failed retry switches to the long wait.
            return retryCount >= retryLimit;
        }

        /// <summary>
        /// Stops the reconnect hanler
        /// </summary>
        public void StopConnection()
        {
            // The count is reset outside the lock, so it can race with RetryLimitReached in
            // LockConnection.
            retryCount = 0;
            lock (ConnectionLock)
            {
                thread.Active = false;
                // Wakes a thread blocked in LockConnection so it can see Active is false and exit
                // without the full wait.
                System.Threading.Monitor.Pulse(ConnectionLock);
            }
        }

        /// <summary>
        /// Resets the retry attempts to base
        /// </summary>
        public void ResetRetries()
        {
            retryCount = 0;
            // After a successful connection, later attempts count as reconnects rather than the
            // first connect.
            firstConnect = false;
        }
    }
}
