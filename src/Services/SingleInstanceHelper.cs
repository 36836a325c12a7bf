namespace dranetix.Services
{
    /// <summary>
    /// Keeps the client to one running instance per user.
    /// </summary>
    public static class SingleInstanceHelper
    {
        private const string MutexName = "Quasalin.PrintClient.dranetix";

        /// <summary>
        /// Runs the action unless another instance holds the mutex; then it returns at once.
        /// </summary>
        public static void EnsureNotAlreadyRunning(Action action)
        {
            using var mutex = new Mutex(true, MutexName, out bool createdNew);
            if (!createdNew)
            {
                return;
            }

            try
            {
                action();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
    }
}
