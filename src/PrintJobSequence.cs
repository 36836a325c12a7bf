/*
 * Groups a sequence's print job batches with a position and a two-minute expiry timer inherited
 * from ExpirationObject. The timer does not run until SetActive, so Expired() stays false for a
 * new sequence.
 */
using System;
using System.Collections.Generic;

namespace dranetix
{
    public class PrintJobSequence : ExpirationObject
    {
        private string id;
        private bool active;
        private int currentIndex;
        private int total;
        private List<PrintJobBatch> printJobBatches;

        public int Total
        {
            get
            {
                return total;
            }
            set
            {
                this.total = value;
            }
        }

        public int CurrentIndex
        {
            get
            {
                return currentIndex;
            }
            set
            {
                this.currentIndex = value;
            }
        }

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                this.id = value;
            }
        }

        public List<PrintJobBatch> PrintJobBatches
        {
            get
            {
                return printJobBatches;
            }
            set
            {
                this.printJobBatches = value;
            }
        }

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

        public PrintJobSequence(string id, int total)
        {
            this.id = id;
            this.total = total;
            this.printJobBatches = new List<PrintJobBatch>();
            // TimeSpan.FromMinutes(2) is 120000 ms, and Expired() turns true once the stopwatch
            // passes that value.
            expireTime = Convert.ToInt32(TimeSpan.FromMinutes(2).TotalMilliseconds);
        }

        /// <summary>
        /// Sets the sequence to active and then starts the timer responsible for expiration.
        /// </summary>
        public void SetActive()
        {
            active = true;
            // StartExpire resumes the stopwatch without resetting it, so calling SetActive again
            // keeps the elapsed time. RestartExpire is the call that resets it.
            StartExpire();
            // Positions count from 1 once the sequence is active; before SetActive, currentIndex
            // is 0.
            currentIndex = 1;
        }
    }
}
