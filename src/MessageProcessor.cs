using Newtonsoft.Json.Linq;
using dranetix.Services;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace dranetix
{
    /// <summary>
    /// Puts the jobs of batch sequences on the print queue in sequence and batch order, whatever
    /// order their websocket messages arrive in.
    /// </summary>
    public class MessageProcessor
    {
        private readonly object processLock = new object();
        private ConcurrentQueue<JToken> printJobQueue;
        private QuasalinAPIClient apiClient;
        private List<PrintJobSequence> sequences = new List<PrintJobSequence>();
        /// <summary>
        /// Job notices for batches that no sequence holds yet.
        /// </summary>
        private List<WaitingPrintJob> waitingPrintJobs = new List<WaitingPrintJob>();

        public MessageProcessor(ConcurrentQueue<JToken> printJobQueue, QuasalinAPIClient apiClient)
        {
            this.printJobQueue = printJobQueue;
            this.apiClient = apiClient;
        }

        /// <summary>
        /// Adds the batch a batch_array message defines to its sequence, then hands over the job
        /// notices that came before it.
        /// </summary>
        public void CreateBatchAndAddToSequence(JToken messageData)
        {
            lock (processLock)
            {
                string sequenceId = (string)messageData["sequence_id"];
                string batchId = (string)messageData["batch_id"];
                var sequence = sequences.FirstOrDefault(s => s.Id == sequenceId);
                if (sequence == null)
                {
                    sequence = new PrintJobSequence(sequenceId, (int)messageData["sequence_total"]);
                    sequences.Add(sequence);
                }

                if (sequence.PrintJobBatches.All(b => b.Id != batchId))
                {
                    var batch = new PrintJobBatch(batchId, sequenceId, printJobQueue, (int)messageData["sequence_index"]);
                    batch.PrintJobs = messageData["batch_array"]!.Select(job => job.ToString()).ToList();
                    sequence.PrintJobBatches.Add(batch);
                }

                if (!sequence.Active)
                {
                    sequence.SetActive();
                }

                foreach (var waiting in waitingPrintJobs.Where(w => (string)w.Data["batch_id"] == batchId).ToList())
                {
                    waitingPrintJobs.Remove(waiting);
                    FetchJob(sequence, waiting.Data);
                }
                MoveOn(sequence);
            }
        }

        /// <summary>
        /// Handles a notice that a job of a batch is ready: it waits for its batch's definition, or
        /// is fetched and held in its batch until its turn.
        /// </summary>
        public void HandleBatch(JToken messageData)
        {
            lock (processLock)
            {
                string batchId = (string)messageData["batch_id"];
                var sequence = sequences.FirstOrDefault(s => s.PrintJobBatches.Any(b => b.Id == batchId));
                if (sequence == null)
                {
                    waitingPrintJobs.Add(new WaitingPrintJob(messageData));
                    return;
                }

                FetchJob(sequence, messageData);
                MoveOn(sequence);
            }
        }

        public void ClearExpiredSequences()
        {
            lock (processLock)
            {
                foreach (var sequence in sequences.Where(s => s.Expired()).ToList())
                {
                    sequences.Remove(sequence);
                    MenuAccessor.ActivityMenu.AddToActivityLog("Print job sequence " + sequence.Id + " expired before all its print jobs arrived.");
                }
            }
        }

        public void ClearExpiredJobs()
        {
            lock (processLock)
            {
                foreach (var waiting in waitingPrintJobs.Where(w => w.Expired()).ToList())
                {
                    waitingPrintJobs.Remove(waiting);
                    MenuAccessor.ActivityMenu.AddToActivityLog("Print job " + waiting.Data["print_job_id"] + " expired before its batch " + waiting.Data["batch_id"] + " was defined.");
                }
            }
        }

        private void FetchJob(PrintJobSequence sequence, JToken messageData)
        {
            string batchId = (string)messageData["batch_id"];
            string printJobId = (string)messageData["print_job_id"];
            var response = apiClient.GetPrintJobs(batchId, printJobId);
            if (!(bool)response["success"]!)
            {
                MenuAccessor.ActivityMenu.AddToActivityLog("Print job " + printJobId + " of batch " + batchId + " could not be retrieved. Error: " + response["error"]?.ToString());
                return;
            }

            sequence.PrintJobBatches.First(b => b.Id == batchId).AddJobToWaitingList(printJobId, response["print_job"]!.ToString());
        }

        /// <summary>
        /// Queues the jobs whose turn has come; a batch with no job left passes the turn on, and a
        /// sequence past its last batch is finished.
        /// </summary>
        private void MoveOn(PrintJobSequence sequence)
        {
            while (sequence.CurrentIndex <= sequence.Total)
            {
                var batch = sequence.PrintJobBatches.FirstOrDefault(b => b.SequenceIndex == sequence.CurrentIndex);
                if (batch == null)
                {
                    return;
                }

                string nextJob = batch.NextJob();
                if (nextJob == null)
                {
                    sequence.CurrentIndex++;
                    continue;
                }

                if (!batch.WaitingPrintJobs.TryGetValue(nextJob, out string? job))
                {
                    return;
                }

                batch.WaitingPrintJobs.Remove(nextJob);
                JToken printJob = JToken.Parse(job);
                batch.AddJobToPrintQueue(nextJob, printJob);
                MenuAccessor.PrintJobMenu.AddToQueuedPrintJobLog((string)printJob["display_name"]);
                sequence.RestartExpire();
            }

            sequences.Remove(sequence);
        }
    }
}
