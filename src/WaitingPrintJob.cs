using Newtonsoft.Json.Linq;

namespace dranetix
{
    /// <summary>
    /// Class representing a print job that have arrived before a sequence have been defined.
    /// </summary>
    class WaitingPrintJob : ExpirationObject
    {
        /// <summary>
        /// Holds the raw job payload until its sequence is known.
        /// </summary>
        private JToken data;

        public JToken Data
        {
            get
            {
                return data;
            }
            set
            {
                this.data = value;
            }
        }

        /// <summary>
        /// Constructor that initializes the print job and starts the expiration timer.
        /// </summary>
        /// <param name="data"></param>
        public WaitingPrintJob(JToken data)
        {
            this.data = data;
            // The wait is 10000 ms, which is 10 seconds, far shorter than the two minutes a
            // sequence gets.
            this.expireTime = 10000; 
            StartExpire();
        }
    }
}
