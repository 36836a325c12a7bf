/*
 * Wraps a Websocket.Client connection that sends the API credentials as cookies and exchanges
 * commands on the PrintQueueChannel channel. The constructor builds the client. Connect or
 * Reconnect starts it and subscribes, and the request methods then send messages over that
 * subscription. Every outgoing frame is built by SendJsonCommand, which nests two separately
 * serialized JSON strings inside the outer object.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Websocket.Client;
using System.Net.WebSockets;
using Newtonsoft.Json;

namespace dranetix
{
    public class WebsocketClientHandler
    {
        private string url, apiUser, apiKey;
        public WebsocketClient Client;
        public string ApiUser
        {
            get { return apiUser; }
        }
        public string ApiKey
        {
            get { return apiKey; }
        }


        public WebsocketClientHandler(string url, string apiUser, string apiKey, string domain) {
            this.url = url; 

            this.apiUser = apiUser; 
            this.apiKey = apiKey;

            // The same container is handed to every socket the factory creates, so each new
            // connection sends the api_user and api_key cookies again for the given domain.
            var cookies = new CookieContainer(2);
            cookies.Add(new Cookie("api_user", apiUser, "/", domain));
            cookies.Add(new Cookie("api_key", apiKey, "/", domain));

            var factory = new Func<ClientWebSocket>(() => new ClientWebSocket
            {
                Options =
                {
                    KeepAliveInterval = TimeSpan.FromSeconds(10),
                    Cookies = cookies
                },
            });

            Client = new WebsocketClient(new Uri(url), factory);
            // The library does not reconnect on its own; reconnecting happens only when Reconnect
            // is called.
            Client.IsReconnectionEnabled = false;
            Client.ReconnectTimeout = TimeSpan.FromSeconds(10);
            Client.ErrorReconnectTimeout = TimeSpan.FromSeconds(10);
        }

        public void Connect()
        {
            if (!Client.IsStarted)
            {
                Client.Start().Wait();
                // The subscribe is sent only when this call started the client; a client that is
                // already started is left as it is.
                SendJsonCommand("PrintQueueChannel", "subscribe");
            }
        }

        public void Reconnect()
        {
            if (!Client.IsStarted)
            {
                Client.Start().Wait();
            }
            else
            {
                Client.Reconnect().Wait();
            }
            // Both paths end with a subscribe, so the channel is requested again on every new
            // connection.
            SendJsonCommand("PrintQueueChannel", "subscribe");
        }

        public void ConfirmPrint(string printJobId)
        {
            // The job id "test" is never confirmed to the server.
            if (printJobId == "test")
            {
                return;
            }
            SendJsonCommand("PrintQueueChannel", "message", printJobId, "confirm_print");
        }

        public void RequestPrintQueueEntries()
        {
            SendJsonCommand("PrintQueueChannel", "message", Environment.MachineName, "request_print_jobs");
        }

        public void RequestUserInfo()
        {
            SendJsonCommand("PrintQueueChannel", "message", null, "request_user_info");
        }

        private void SendJsonCommand(string channel, string command, string? message = null, string? action = null)
        {
            // Example: message "42" with action "confirm_print" sends
            // {"command":"message","identifier":"{\"channel\":\"PrintQueueChannel\"}","data":"{\"message\":\"42\",\"action\":\"confirm_print\"}"},
            // so identifier and data are strings, not objects.
            string identifier = GenerateSerializedJson("channel", channel);
            string data = GenerateSerializedJson("message", message, action);

            var jsonObjectToSend = new JObject
            {
                ["command"] = command,
                ["identifier"] = identifier,
                ["data"] = data,
            };

            var jsonString = JsonConvert.SerializeObject(jsonObjectToSend);
            Client.Send(jsonString);
        }

        private string GenerateSerializedJson(string element, string? data, string? action = null)
        {
            var jsonObject = new JObject
            {
                [element] = data,
            };

            // Without an action the object holds only the element key, and a null data value keeps
            // that key, serialized as null.
            if (action != null)
            {
                jsonObject.Add("action", action);
            }

            return JsonConvert.SerializeObject(jsonObject);
        }
    }
}
