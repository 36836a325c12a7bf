using System.Collections.Concurrent;
using Avalonia.Headless.XUnit;
using Newtonsoft.Json.Linq;
using Websocket.Client;
using Xunit;
using static dranetix.Tests.TestSupport;

namespace dranetix.Tests
{
    public class BatchTests
    {
        private static readonly string run = Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// Holds a batch job at the stand-in, as the print server holds it.
        /// </summary>
        private static void HoldJob(string batch, string job)
        {
            Post("/stub/print_jobs", new JObject
            {
                ["print_job_id"] = run + job,
                ["batch_id"] = run + batch,
                ["printer_name"] = "LabelPrinter",
                ["label_format"] = "zpl",
                ["display_name"] = job,
                ["base64"] = Base64(job),
            });
        }

        /// <summary>
        /// A notice says that one job of a batch is ready and carries only the two ids; the client
        /// has to fetch the job itself.
        /// </summary>
        private static JObject Notice(string batch, string job) => new JObject { ["batch_id"] = run + batch, ["print_job_id"] = run + job };

        /// <summary>
        /// The sequence id comes from the batch name's first letter. "A1" and "A2" both give
        /// run+"SA", so they form one sequence of two batches, ordered by sequence_index. "B1"
        /// gives run+"SB".
        /// </summary>
        private static JObject Definition(string batch, int index, params string[] jobs) => new JObject
        {
            ["batch_array"] = new JArray(jobs.Select(job => run + job)),
            ["batch_id"] = run + batch,
            ["sequence_id"] = run + "S" + batch.Substring(0, 1),
            ["sequence_index"] = index,
            ["sequence_total"] = 2,
        };

        /// <summary>
        /// Only entries with a batch_id count, and they are listed in queue order by display name,
        /// which HoldJob sets to the bare job name.
        /// </summary>
        private static string[] Queued(ConcurrentQueue<JToken> queue) => queue.Where(job => job["batch_id"] != null).Select(job => (string)job["display_name"]!).ToArray();

        [AvaloniaFact]
        public void SequencePrintsInSequenceAndBatchOrderWhateverTheArrivalOrder()
        {
            var settings = WriteSettings();
            var queue = new ConcurrentQueue<JToken>();
            var apiClient = new QuasalinAPIClient(settings.apiUrl!, settings.psUrl!, "demo", "demo-key", null, null, null);
            var thread = new WebsocketThread(queue, new WebsocketClientHandler(settings.wsUrl!, "demo", "demo-key", "localhost"), apiClient);
            thread.Start();
            try
            {
                // All four jobs are held before any message arrives, so each notice can be fetched
                // at once.
                foreach (var (batch, job) in new[] { ("A1", "A1-J1"), ("A1", "A1-J2"), ("A2", "A2-J1"), ("A2", "A2-J2") })
                {
                    HoldJob(batch, job);
                }

                // The arrival order is scrambled. Batch A2 (index 2) is announced and defined
                // before A1 (index 1), and within each batch the second job's notice comes before
                // the first's.
                foreach (var message in new[]
                {
                    Notice("A2", "A2-J2"), Notice("A2", "A2-J1"), Definition("A2", 2, "A2-J1", "A2-J2"),
                    Definition("A1", 1, "A1-J1", "A1-J2"), Notice("A1", "A1-J2"), Notice("A1", "A1-J1"),
                })
                {
                    thread.HandleMessage(ResponseMessage.TextMessage(new JObject { ["message"] = message }.ToString()));
                }

                // A1 comes before A2 because of its sequence_index, and within each batch the jobs
                // follow batch_array. The expected order is the reverse of the notices' arrival
                // order within each batch.
                Assert.Equal(new[] { "A1-J1", "A1-J2", "A2-J1", "A2-J2" }, Queued(queue));
            }
            finally
            {
                thread.Stop();
            }
        }

        [AvaloniaFact]
        public void JobThatCannotBeFetchedIsNotQueuedAndTheSequenceWaits()
        {
            var settings = WriteSettings();
            var queue = new ConcurrentQueue<JToken>();
            var processor = new MessageProcessor(queue, new QuasalinAPIClient(settings.apiUrl!, settings.psUrl!, "demo", "demo-key", null, null, null));

            // This defines a sequence with one one-job batch at index 1 of 2, before anything is
            // held for B1-J1.
            processor.CreateBatchAndAddToSequence(Definition("B1", 1, "B1-J1"));
            // Fetching B1-J1 fails here, because nothing is held under that id yet.
            processor.HandleBatch(Notice("B1", "B1-J1"));
            Assert.Empty(queue);
            Assert.Contains($"Print job {run}B1-J1 of batch {run}B1 could not be retrieved. Error: No print job", Log());

            HoldJob("B1", "B1-J1");
            // The same notice repeated after the job is held is expected to queue it. This shows
            // the failed fetch left the batch waiting instead of dropping it.
            processor.HandleBatch(Notice("B1", "B1-J1"));
            Assert.Equal(new[] { "B1-J1" }, Queued(queue));
        }
    }
}
