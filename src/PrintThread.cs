using Newtonsoft.Json.Linq;
using dranetix.Services;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace dranetix
{
    /// <summary>
    /// Queues and handles printing of print jobs recieved from quasalin
    /// </summary>
    public class PrintThread : ApplicationThread
    {

        /// <summary>
        /// Creates the thread that handles the print queue
        /// </summary>
        /// <param name="printJobQueue">Queue with print jobs, pending to be printed</param>
        /// <param name="wsClient">Object for dealing with websocket messages</param>
        public PrintThread(ConcurrentQueue<JToken> printJobQueue, WebsocketClientHandler wsClient)
        {
            // The queue is shared with the producer that receives jobs, which is why
            // ConcurrentQueue is needed.
            this.printJobQueue = printJobQueue;
            this.wsClient = wsClient;
        }

        /// <summary>
        /// Process print queue while the entire thread is active
        /// </summary>
        protected override void Work()
        {
            // Names the thread so it can be identified when debugging.
            thread.Name = "Print Thread";

            while (active)
            {
                if (printJobQueue.Count > 0)
                {
                    ProcessPrintQueue();
                }

                // Polls every 500 ms, so a new job waits at most about half a second before
                // processing starts.
                Thread.Sleep(500); //Print 0.5 seconds - to give some air to the client
            }
        }

        /// <summary>
        /// Process print queue until empty
        /// </summary>
        private void ProcessPrintQueue()
        {
            // Errors are logged to the activity menu, so one bad job ends this pass; later jobs stay
            // queued for the next pass.
            try
            {
                if (settings.debugMode && printJobQueue.Count > 0)
                {
                    activityMenu.AddToActivityLog(printJobQueue.Count + " in print queue");
                }
                while (printJobQueue.Count > 0)
                {
                    // The Count check and TryDequeue are not atomic. A null result means another
                    // consumer emptied the queue first, or a null token was queued, and the loop
                    // stops.
                    printJobQueue.TryDequeue(out JToken? result);

                    if (result != null)
                    {
                        if (settings.debugMode)
                        {
                            activityMenu.AddToActivityLog(result["print_job_id"] + " dequeued");
                            activityMenu.AddToActivityLog($"Remaning in queue {printJobQueue.Count}");
                        }
                        // Perform and send confirmation message 
                        PrintResult(result);
                    }
                    else
                    {
                        if (settings.debugMode)
                        {
                            activityMenu.AddToActivityLog($"Deueue result failed, remaining in queue {printJobQueue.Count}");
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MenuAccessor.ActivityMenu.AddToActivityLog(e.Message);
            }
        }

        /// <summary>
        /// Prints and send confirmation after printing
        /// </summary>
        private void PrintResult(JToken result)
        {
            // The job id and display name are read with explicit casts and are null when the key
            // is missing.
            var printJobId = (string)result["print_job_id"];
            var displayName = (string)result["display_name"];

            if (settings.debugMode)
            {
                activityMenu.AddToActivityLog(printJobId + " starting print");
            }

            // Only a successful print moves the job from the queued log to the printed log.
            if (PerformPrint(printJobId, result))
            {
                printJobMenu.RemoveFromQueuedPrintJobLog(displayName);
                printJobMenu.AddToPrintJobLog(displayName);

                if (settings.debugMode)
                {
                    activityMenu.AddToActivityLog(printJobId + " sent to printer");
                }
            }
            else
            {
                activityMenu.AddToActivityLog(displayName + " could not be printed");
            }

            // Confirmation is sent even when printing fails, so a failed job is not delivered
            // again.
            wsClient.ConfirmPrint(printJobId);

            if (settings.debugMode)
            {
                activityMenu.AddToActivityLog(printJobId + " confirmed");
            }
        }

        /// <summary>
        /// Sends the print file to the printer
        /// </summary>
        /// <returns>True or false depending on the success of the print</returns>
        private bool PerformPrint(string printJobId, JToken result)
        {
            bool success = false;

            // Test-print mode skips the printer entirely and reports success, so the job is still
            // confirmed.
            if (settings.testPrint)
            {
                return true;
            }

            string printerName = (string)result["printer_name"];
            string labelFormat = (string)result["label_format"];

            // Any label_format other than "zpl", including a missing one, is treated as PDF.
            string fileType = labelFormat == "zpl" ? ".zpl" : ".pdf";
            // Each job is written to a new temp file with a random GUID name, which is deleted once
            // the printer has been sent it.
            string fileName = GetFileFromBase64String((string)result["base64"], fileType);

            // Select correct driver type e.g. Windows or Unix
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // On Unix, including macOS, the label format goes to the Unix handler in place of
                // a document name.
                success = PrintHandlerUnix.SendFileToPrinter(printerName, fileName, labelFormat);
            }
            else
            {
                if (labelFormat == "zpl")
                {
                    success = PrintHandlerZpl.SendFileToPrinter(printerName, fileName, printJobId);
                }
                else
                {
                    success = PrintHandlerPdf.SendFileToPrinter(printerName, fileName, printJobId);
                }
            }
            File.Delete(fileName);

            return success;
        }

        /// <summary>
        /// Saves printfile to filesystem from a base64 string (json content)
        /// </summary>
        /// <param name="input">base64 string</param>
        /// <param name="fileType">file ending</param>
        /// <returns>Path to file that was just saved</returns>
        private string GetFileFromBase64String(string input, string fileType)
        {
            // This uses string concatenation rather than Path.Combine, which relies on GetTempPath
            // ending with a directory separator.
            string fileName = Path.GetTempPath() + Guid.NewGuid().ToString() + fileType;
            File.WriteAllBytes(fileName, Convert.FromBase64String(input.ToString()));
            return fileName;
        }
    }
}
