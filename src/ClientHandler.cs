/*
 * Owns the API and websocket clients built from the settings and the print, websocket and
 * file-handler threads that use them. InitializeClients and ApplyClientsChanges set the endpoints,
 * build both clients, replace the print and websocket threads so each gets the new clients,
 * restart the file handler thread and send a printer update through the API client. The job queue
 * created in the constructor is handed to every print and websocket thread. Replacing a thread
 * only signals the old one to stop.
 */
using Newtonsoft.Json.Linq;
using dranetix.Services;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace dranetix
{
    public class ClientHandler
    {
        private PrintThread printThread;
        private WebsocketThread websocketThread;
        private FileHandlerThread fileHandlerThread;
        /// <summary>
        /// Created once in the constructor, so jobs still queued stay in the queue when the threads
        /// using it are replaced.
        /// </summary>
        private ConcurrentQueue<JToken> printJobQueue;
        private WebsocketClientHandler wsClient;
        private QuasalinAPIClient apiClient;

        /// <summary>
        /// These are the endpoint defaults. Each non-empty endpoint setting overwrites its field,
        /// so clearing a setting later keeps the last applied value rather than going back to these
        /// defaults.
        /// </summary>
        private string psDomain = ".ps.quasalin.com";
        private string psUrl = "https://ps.quasalin.com/api/";
        private string wsUrl = "wss://ps.quasalin.com/websocket";
        private string apiUrl = "https://app.quasalin.com/api/public/v3/";

        public QuasalinAPIClient ApiClient
        {
            get
            {
                return apiClient;
            }
        }

        public ConcurrentQueue<JToken> PrintJobQueue
        {
            get
            {
                return printJobQueue;
            }
        }

        public ClientHandler()
        {
            printJobQueue = new ConcurrentQueue<JToken>();
        }

        /// <summary>
        /// Initializes clients that depend on variables from the Settings.
        /// The Clients are classes that uses the Settings in their constructor.
        /// <br/>
        /// Starts a new Print Thread that listens for new Print Jobs in the print job queue.
        /// <br/>
        /// The WebsocketThread is then initialized and started, which creates a background thread for handling Print Jobs arriving through the websocket connection.
        /// </summary>
        /// <param name="settings"></param>
        public void InitializeClients(Settings settings)
        {
            // Without both credentials nothing is built or started, and apiClient stays null.
            if (string.IsNullOrEmpty(settings.apiUser) || string.IsNullOrEmpty(settings.apiKey))
            {
                return;
            }

            psDomain = !String.IsNullOrEmpty(settings.psDomain) ? settings.psDomain : psDomain;
            apiUrl = !String.IsNullOrEmpty(settings.apiUrl) ? settings.apiUrl : apiUrl;
            wsUrl = !String.IsNullOrEmpty(settings.wsUrl) ? settings.wsUrl : wsUrl;
            psUrl = !String.IsNullOrEmpty(settings.psUrl) ? settings.psUrl : psUrl;


            apiClient = new QuasalinAPIClient(apiUrl, psUrl, settings.apiUser, settings.apiKey, settings.proxyUrl, settings.proxyUsername, settings.proxyPassword);

            wsClient = new WebsocketClientHandler(wsUrl, settings.apiUser, settings.apiKey, psDomain);

            // Threads are replaced only after both clients exist, because each new thread is given
            // the current client instances.
            ApplyPrintChanges(settings);

            ApplyWebsocketChanges(settings);

            ApplyFileHandlerChanges(settings);

            UpdatePrinters();
        }

        public void ApplyClientsChanges(Settings newSettings)
        {
            // Only credentials and proxy values decide a rebuild, so a change to just an endpoint
            // or psDomain keeps the current clients and threads. Empty credentials are not
            // rejected here.
            bool changeApiClient = apiClient == null ||
                apiClient.ApiUser != newSettings.apiUser ||
                apiClient.ApiKey != newSettings.apiKey ||
                apiClient.ProxyUrl != newSettings.proxyUrl ||
                apiClient.ProxyUsername != newSettings.proxyUsername ||
                apiClient.ProxyPassword != newSettings.proxyPassword;

            if (changeApiClient)
            {
                psDomain = !String.IsNullOrEmpty(newSettings.psDomain) ? newSettings.psDomain : psDomain;
                apiUrl = !String.IsNullOrEmpty(newSettings.apiUrl) ? newSettings.apiUrl: apiUrl;
                wsUrl = !String.IsNullOrEmpty(newSettings.wsUrl) ? newSettings.wsUrl : wsUrl;
                psUrl = !String.IsNullOrEmpty(newSettings.psUrl) ? newSettings.psUrl : psUrl;

                apiClient = new QuasalinAPIClient(apiUrl, psUrl, newSettings.apiUser, newSettings.apiKey, newSettings.proxyUrl, newSettings.proxyUsername, newSettings.proxyPassword);

                wsClient = new WebsocketClientHandler(wsUrl, newSettings.apiUser, newSettings.apiKey, psDomain);

                ApplyPrintChanges(newSettings);

                ApplyWebsocketChanges(newSettings);

                UpdatePrinters();
            }

            // Runs whether or not the clients changed, so every settings change restarts the file
            // handler thread.
            ApplyFileHandlerChanges(newSettings);
        }

        private void ApplyPrintChanges(Settings newSettings)
        {
            if (printThread != null)
            {
                // Stop only clears the old thread's active flag and does not wait, so old and new
                // threads can briefly run side by side on the same queue.
                printThread.Stop();
            }

            printThread = new PrintThread(printJobQueue, wsClient);
            printThread.Start();
        }

        private void ApplyWebsocketChanges(Settings newSettings)
        {
            if (websocketThread != null)
            {
                websocketThread.Stop();
            }

            websocketThread = new WebsocketThread(printJobQueue, wsClient, apiClient);
            websocketThread.Start();
        }

        public void ApplyFileHandlerChanges(Settings newSettings)
        {
            if (fileHandlerThread != null)
            {
                fileHandlerThread.Stop();
            }

            // When file integration is off, the field still refers to the stopped thread.
            if (newSettings.useFileIntegration)
            {
                fileHandlerThread = new FileHandlerThread(apiClient);
                fileHandlerThread.Start();
            }
        }

        public void StopClients(bool stopOnlyFileHandler = false)
        {
            if (websocketThread != null)
            {
                websocketThread.Stop();
            }

            if (printThread != null)
            {
                printThread.Stop();
            }

            if (fileHandlerThread != null)
            {
                fileHandlerThread.Stop();
            }
        }

        private void UpdatePrinters()
        {
            var updatePrinterResponse = apiClient.UpdatePrinters();
            // A failed update is only logged, and threads already started keep running.
            if (!(bool)updatePrinterResponse["success"])
            {
                MenuAccessor.ActivityMenu.AddToActivityLog("Printers could not be updated. Error: " + updatePrinterResponse["error"]?.ToString());
            }
        }
    }
}
