using Avalonia.Headless.XUnit;
using dranetix.Services;
using Newtonsoft.Json.Linq;
using Xunit;
using static dranetix.Tests.TestSupport;

namespace dranetix.Tests
{
    public class PrintTests
    {
        /// <summary>
        /// The hostname defaults to this machine, so the job is addressed to the running client;
        /// passing another host makes a job this client must ignore.
        /// </summary>
        private static JObject Job(string name, string printer, string base64, string? host = null) => new JObject
        {
            ["printer_name"] = printer,
            ["label_format"] = "zpl",
            ["display_name"] = name,
            ["base64"] = base64,
            ["hostname"] = host ?? Environment.MachineName,
        };

        [AvaloniaFact]
        public void ServerJobIsPrintedListedAndConfirmed()
        {
            // StartClients returns only after the clients have asked for pending jobs, so the jobs
            // posted next arrive while they are listening.
            var clients = StartClients(new ClientHandler(), WriteSettings());
            try
            {
                var before = Captured();
                Post("/stub/print_jobs", Job("Elsewhere", "LabelPrinter", Base64("^XA^FDelsewhere^FS^XZ"), "another-host"));
                string id = (string)Post("/stub/print_jobs", Job("Order 4", "LabelPrinter", Base64("^XA^FDorder 4^FS^XZ")))["print_job_id"]!;

                // Only the job for this host is printed; the "another-host" job must produce no
                // capture.
                Assert.Equal(new[] { "^XA^FDorder 4^FS^XZ" }, WaitForCaptured(before, 1));
                WaitFor(() => State()["confirmed_jobs"]!.Values<string>().Contains(id));
                WaitFor(() => MenuAccessor.PrintJobMenu.PrintJobs.Contains("Order 4"));
                // A printed job moves to PrintJobs and is no longer in the queued list.
                Assert.DoesNotContain("Order 4", MenuAccessor.PrintJobMenu.QueuedPrintJobs);
                // A one-second wait gives any second print, of this job or the other host's, time
                // to appear before the single-capture check.
                Thread.Sleep(1000);
                Assert.Single(Captured().Except(before));
            }
            finally
            {
                clients.StopClients();
            }
        }

        [AvaloniaFact]
        public void FailedPrintsAreLoggedAndConfirmedAndLaterJobsStillPrint()
        {
            var clients = StartClients(new ClientHandler(), WriteSettings());
            try
            {
                var before = Captured();
                // A job for an unknown printer fails but must still be confirmed, so the service
                // does not resend it.
                string missing = (string)Post("/stub/print_jobs", Job("No printer", "NoSuchPrinter", Base64("^XA^XZ")))["print_job_id"]!;
                // Invalid base64 fails at decoding, and the log keeps Convert's error message.
                Post("/stub/print_jobs", Job("Bad content", "LabelPrinter", "not base64!"));
                Post("/stub/print_jobs", Job("After", "LabelPrinter", Base64("^XA^FDafter^FS^XZ")));

                // The last valid job still prints and is the only capture, so the two failures did
                // not block the queue.
                Assert.Equal(new[] { "^XA^FDafter^FS^XZ" }, WaitForCaptured(before, 1));
                WaitFor(() => State()["confirmed_jobs"]!.Values<string>().Contains(missing));
                Assert.Contains("No printer could not be printed", Log());
                Assert.Contains("not a valid Base-64 string", Log());
            }
            finally
            {
                clients.StopClients();
            }
        }
    }
}
