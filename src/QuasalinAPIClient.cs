using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using dranetix.Services;
using System;
using System.Collections;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace dranetix
{
    /// <summary>
    /// This class is responsible for HTTP communication with the Quasalin API environment
    /// </summary>
    public class QuasalinAPIClient
    {
        private HttpClient client;
        private string apiUrl;
        private string apiUser;
        private string apiKey;
        private string psUrl;
        private string? proxyUrl;
        private string? proxyUsername;
        private string? proxyPassword;

        public string ApiUser
        {
            get { return apiUser; }
        }

        public string ApiKey
        {
            get { return apiKey; }
        }

        public string? ProxyUrl
        {
            get { return proxyUrl; }
        }
        public string? ProxyUsername
        {
            get { return proxyUsername; }
        }

        public string? ProxyPassword
        {
            get { return proxyPassword; }
        }

        /// <summary>
        /// Creates HTTP Client for client to communcate with quasalin environment
        /// </summary>
        /// <param name="apiUrl">URL of API endpoint</param>
        /// <param name="apiUser">User for Basic Auth</param>
        /// <param name="apiKey">Password for Basic Auth</param>
        public QuasalinAPIClient(string apiUrl, string psUrl, string apiUser, string apiKey, string ?proxyUrl, string? proxyUsername, string? proxyPassword)
        {
            this.apiUrl = apiUrl;
            this.apiUser = apiUser;
            this.apiKey = apiKey;
            this.psUrl = psUrl;
            this.proxyUrl = proxyUrl;
            this.proxyUsername = proxyUsername;
            this.proxyPassword = proxyPassword;

            // An empty proxyUrl means a direct connection; otherwise all traffic goes through the
            // configured proxy.
            if (string.IsNullOrEmpty(proxyUrl))
            {
                this.client = new HttpClient();
            }
            else
            {
                this.client = new HttpClient(CreateWebProxy());
            }

            // Basic auth encodes user:key in ASCII, so non-ASCII characters become '?'.
            var authenticationString = apiUser + ":" + apiKey;
            var authenticationBytes = System.Text.Encoding.ASCII.GetBytes(authenticationString);

            this.client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authenticationBytes));
        }

        public HttpClientHandler CreateWebProxy()
        {
            // An invalid proxy URL falls back to a handler without a proxy, and the failure is
            // logged.
            HttpClientHandler handler = null;
            try
            {
                WebProxy webProxy = new WebProxy()
                {
                    Address = new Uri(proxyUrl),
                    BypassProxyOnLocal = false,
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(
                        userName: proxyUsername,
                        password: proxyPassword)
                };
                handler = new HttpClientHandler()
                {
                    Proxy = webProxy
                };
            }
            catch (Exception e)
            {
                MenuAccessor.ActivityMenu.AddToActivityLog("Could not connect to Proxy: " + e.Message);
                handler = new HttpClientHandler();
            }

            return handler;

        }

        /// <summary>
        /// Sends a get request to a given endpoint
        /// </summary>
        /// <param name="query">Content to send to the endpoint</param>
        /// <returns>HTTP Response from the endpoint</returns>
        public JObject GenericGet(string? query = null)
        {
            string endpoint = this.apiUrl + "generic_get_request";
            // Blocks the caller on .Result. Errors are never thrown, because the call methods
            // catch them into success=false.
            return GetCall(endpoint, query, false).Result;
        }

        /// <summary>
        /// Sends a put request to a given endpoint
        /// </summary>
        /// <param name="data">Content to send to the endpoint</param>
        /// <returns>HTTP Response from the endpoint</returns>
        public JObject GenericPut(JObject data)
        {
            string endpoint = this.apiUrl + "generic_put_request";
            return PutCall(endpoint, data, false).Result;
        }

        /// <summary>
        /// Sends a post request to a given endpoint
        /// </summary>
        /// <param name="data">Content to send to the endpoint</param>
        /// <returns>HTTP Response from the endpoint</returns>
        public JObject GenericPost(JObject data)
        {
            string endpoint = this.apiUrl + "generic_post_request";
            return PostCall(endpoint, data, false).Result;
        }

        /// <summary>
        /// Sends a delete request to a given endpoint
        /// </summary>
        /// <param name="query">Content to send to the endpoint</param>
        /// <returns>HTTP Response from the endpoint</returns>
        public JObject GenericDelete(string? query = null)
        {
            string endpoint = this.apiUrl + "generic_delete_request";
            return DeleteCall(endpoint, query, false).Result;
        }


        /// <summary>
        /// Gets all available print tests from the system
        /// </summary>
        /// <returns>HTTP Response from the endpoint</returns>
        public JObject GetAvailablePrintTests()
        {
            string endpoint = this.apiUrl + "available_print_tests";
            return GetCall(endpoint).Result;
        }

        /// <summary>
        /// Gets a specific print test
        /// </summary>
        /// <param name="displayName">Displayname on TestPrint (Shipment or Consignor label)</param>
        /// <param name="labelFormat">Eg pdf or zpl</param>
        /// <returns>HTTP Response from the endpoint</returns>
        public JObject GetPrintTest(string displayName, string labelFormat)
        {
            string endpoint = this.apiUrl + "print_test";
            // Query values are URL-encoded, so '&' or spaces in names stay in their value.
            return GetCall(endpoint, "display_name=" + Uri.EscapeDataString(displayName) + "&label_format=" + Uri.EscapeDataString(labelFormat)).Result;
        }

        /// <summary>
        /// Gets ZPL configuration for a user
        /// </summary>
        /// <returns>HTTP Response from the endpoint</returns>
        public JObject GetPrintConfiguration()
        {
            string endpoint = this.apiUrl + "zpl_setup";
            return GetCall(endpoint).Result;
        }

        /// <summary>
        /// Gets a print job from list based on print job id and batch id
        /// </summary>
        /// <param name="printJobId">print job id from the json object</param>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public JObject GetPrintJobs(string batchId, string printJobId)
        {
            string endpoint = this.psUrl + "print_jobs";
            // Print jobs go to psUrl, not apiUrl.
            return GetCall(endpoint: endpoint, query: "batch_id=" + Uri.EscapeDataString(batchId) + "&client_print_id=" + Uri.EscapeDataString(printJobId)).Result;
        }

        /// <summary>
        /// Updates the list of printers available on the client printer
        /// </summary>
        /// <returns>HTTP Response from the endpoint</returns>
        public JObject UpdatePrinters()
        {
            ArrayList printerList = new ArrayList();
            foreach (String printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                printerList.Add(printer);
            }

            // Printer names are comma-joined, so a name that contains a comma cannot be split back
            // apart.
            string printers = String.Join(",", printerList.ToArray());

            var data = new JObject
            {
                ["printers"] = printers,
                ["host_name"] = System.Environment.MachineName,
                ["client_version"] = VersionHandler.ClientVersion(),
                ["os_version"] = VersionHandler.OSVersion(),
                ["app_type"] = "print_client_crossplatform_v1",
            };

            // The .NET version is reported only on Windows.
            if(OperatingSystem.IsWindows())
            {
                data["dot_net_version"] = VersionHandler.DotNetVersion();
            }

            string updateUrl = this.apiUrl + "desktop_apps/update_printers";

            return PostCall(updateUrl, data).Result;
        }

        public JObject UpdateLastPulse()
        {
            var data = new JObject
            {
                ["host_name"] = System.Environment.MachineName,
            };

            string pulseUrl = this.apiUrl + "desktop_apps/update_last_pulse";

            return PostCall(pulseUrl, data).Result;
        }
        public JObject UpdateActivityLogContent()
        {
            var data = new JObject
            {
                ["host_name"] = System.Environment.MachineName,
                ["activity_log"] = string.Join("\n", LogHandler.Load("log.txt")),
            };

            string? updateActivityLogContentUrl = this.apiUrl + "desktop_apps/update_activity_log";

            return PostCall(updateActivityLogContentUrl, data).Result;
        }

        /// <summary>
        /// Creates a GET request
        /// </summary>
        /// <param name="endpoint">Endpoint wanted to send request to</param>
        /// <param name="query">Content of the request</param>
        /// <param name="printError">Whether errors should be posted in the console</param>
        /// <returns>HTTP Response from the endpoint</returns>
        private async Task<JObject> GetCall(string endpoint, string? query = null, bool printError = true)
        {
            JObject returnObject = new JObject();
            try
            {
                string call = endpoint;
                if (query != null)
                {
                    call += "?" + query;
                }

                Uri uri = new Uri(call);
                // The async methods block with .Result and contain no await, so they run
                // synchronously on the calling thread.
                HttpResponseMessage response = this.client.GetAsync(uri).Result;
                var content = response.Content.ReadAsStringAsync().Result;

                returnObject = CreateReturnObject(content, response, printError);
            }
            catch (Exception)
            {
                // Any failure, whether network, invalid URI or non-JSON body, gives an object with
                // only success=false.
                returnObject["success"] = false;
            }

            return returnObject;
        }

        /// <summary>
        /// Creates a PUT request
        /// </summary>
        /// <param name="endpoint">Endpoint wanted to send request to</param>
        /// <param name="data">Content of the request</param>
        /// <param name="printError">Whether errors should be posted in the console</param>
        /// <returns>HTTP Response from the endpoint</returns>
        private async Task<JObject> PutCall(string endpoint, JObject data, bool printError = true)
        {
            JObject returnObject = new JObject();
            try
            {
                StringContent content = new StringContent(data.ToString(), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = this.client.PutAsync(endpoint, content).Result;

                var responseContent = response.Content.ReadAsStringAsync().Result;

                returnObject = CreateReturnObject(responseContent, response, printError);
            }
            catch (Exception)
            {
                returnObject["success"] = false;
            }

            return returnObject;
        }

        /// <summary>
        /// Creates a POST request
        /// </summary>
        /// <param name="endpoint">Endpoint wanted to send request to</param>
        /// <param name="data">Content of the request</param>
        /// <param name="printError">Whether errors should be posted in the console</param>
        /// <returns>HTTP Response from the endpoint</returns>
        private async Task<JObject> PostCall(string endpoint, JObject data, bool printError = true)
        {
            JObject returnObject = new JObject();
            try
            {
                StringContent content = new StringContent(data.ToString(), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = this.client.PostAsync(endpoint, content).Result;

                var responseContent = response.Content.ReadAsStringAsync().Result;

                returnObject = CreateReturnObject(responseContent, response, printError);
            }
            catch (Exception)
            {
                returnObject["success"] = false;
            }

            return returnObject;
        }

        /// <summary>
        /// Creates a DELETE request
        /// </summary>
        /// <param name="endpoint">Endpoint wanted to send request to</param>
        /// <param name="query">Content of the request</param>
        /// <param name="printError">Whether errors should be posted in the console</param>
        /// <returns>HTTP Response from the endpoint</returns>
        private async Task<JObject> DeleteCall(string endpoint, string? query = null, bool printError = true)
        {
            JObject returnObject = new JObject();

            try
            {
                string call = endpoint;
                if (query != null)
                {
                    call += "?" + query;
                }

                Uri uri = new Uri(call);
                HttpResponseMessage response = this.client.DeleteAsync(uri).Result;
                var content = response.Content.ReadAsStringAsync().Result;

                returnObject = CreateReturnObject(content, response, printError);
            }
            catch (Exception)
            {
                returnObject["success"] = false;
            }

            return returnObject;
        }


        /// <summary>
        /// Creates an object which contains api data as well as confirmation of success response from request
        /// </summary>
        /// <param name="content">Content of the response</param>
        /// <param name="result">HTTP response of the request</param>
        /// <param name="printError">Whether errors should be posted in the console</param>
        /// <returns>Object containing http response data</returns>
        private JObject CreateReturnObject(string content, HttpResponseMessage result, bool printError)
        {
            // Throws on a non-JSON or array body, which the caller's catch turns into
            // success=false.
            JObject loadedObject = JObject.Parse(content);
            bool success = false;

            // Success needs both a 2xx status and no "error" key in the body.
            if (result.IsSuccessStatusCode && loadedObject["error"] == null)
            {
                success = true;
            }
            else if (printError && (loadedObject["error"] != null))
            {
                Console.WriteLine("An error has occurred: " + (string)loadedObject["error"]);
            }

            // Overwrites any "success" field sent by the server.
            loadedObject["success"] = success;

            return loadedObject;
        }
    }
}
