using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace dranetix
{
    /// <summary>
    /// Class representing a print job batch belonging to a print job sequence.
    /// The print job batch consists of multiple print jobs, which are added to the printJobs list when the batch is being set up
    /// and the ids of the print jobs are added through the communication through the websocket client.
    /// When a print job is received, the print job is added to the waitingPrintJobs dictionary, which gets streamlined through the jobs available.
    /// </summary>
    public class PrintJobBatch
    {
        /// <summary>
        /// A batch is one ordered slice of a sequence. printJobs holds the ids still expected, and
        /// its head is the next one allowed to print.
        /// </summary>
        private string id;
        private string sequenceId;
        private bool active;
        private int sequenceIndex;
        private List<string> printJobs = new List<string>();
        /// <summary>
        /// Jobs that arrive ahead of their turn are held here, keyed by id, until the head of
        /// printJobs reaches them.
        /// </summary>
        private Dictionary<string, string> waitingPrintJobs = new Dictionary<string, string>();
        /// <summary>
        /// This is the shared queue the print thread drains, so enqueuing here is what actually
        /// sends a job to print.
        /// </summary>
        private ConcurrentQueue<JToken> printJobQueue;

        public string Id
        {
            get
            {
                return id;
            }
        }

        public string SequenceId
        {
            get
            {
                return sequenceId;
            }
        }

        public int SequenceIndex
        {
            get
            {
                return sequenceIndex;
            }
        }

        public Dictionary<string, string> WaitingPrintJobs
        {
            get
            {
                return waitingPrintJobs;
            }
        } 

        public List<string> PrintJobs
        {
            get
            {
                return printJobs;
            }
            set
            {
                this.printJobs = value;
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

        public PrintJobBatch(string id, string sequenceId, ConcurrentQueue<JToken> printJobQueue, int sequenceIndex)
        {
            this.id = id;
            this.sequenceId = sequenceId;
            this.printJobQueue = printJobQueue;
            this.sequenceIndex = sequenceIndex;
        }

        /// <summary>
        /// Retrieves the next item on the list and returns it, if it exist.
        /// </summary>
        /// <returns></returns>
        public string NextJob()
        {
            // Returns null when the list is empty, which means every job in the batch has been
            // queued.
            return printJobs.FirstOrDefault();
        }

        /// <summary>
        /// When a new job is received that matches the next job in the sequence, it is added to the printjob queue.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="job"></param>
        public void AddJobToPrintQueue(string id, JToken job)
        {
            // Remove drops only the first matching id and does nothing if the id is absent, yet
            // the job is still enqueued either way.
            printJobs.Remove(id);
            printJobQueue.Enqueue(job);
        }

        /// <summary>
        /// When a new job is received, but it isn't the next in line in the batch, the job is added to the waiting list
        /// </summary>
        /// <param name="id"></param>
        /// <param name="job"></param>
        public void AddJobToWaitingList(string id, string job)
        {
            // A duplicate id keeps the first copy, and Add would throw on the duplicate instead.
            if (waitingPrintJobs.ContainsKey(id))
            {
                return;
            }

            waitingPrintJobs.Add(id, job);
        }
    }
}
