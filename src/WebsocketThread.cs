/*
 * Runs the websocket connection on its own thread. Work connects once, then every 500 ms checks
 * that the socket is open, reconnects when it is not, and lets the message processor drop expired
 * sequences and jobs. Incoming frames and disconnections arrive through the client's streams,
 * subscribed in the constructor, and are handled by HandleMessage and HandleDisconnect outside
 * that loop. HandleConnect and HandleDisconnect share the menu's IsOnline flag and the reconnect
 * handler's retry count. A disconnect clears the flag and counts a retry, and the next successful
 * connect sets the flag, runs the connect actions and resets the retries.
 */
using Websocket.Client;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using Newtonsoft.Json;
using dranetix.ViewModels;
using dranetix.Services;
using dranetix.Localizer;

namespace dranetix
{
    public class WebsocketThread : ApplicationThread
    {
        NotificationViewModel notification;
        ReconnectHandler reconnectHandler;
        MessageProcessor messageProcessor;
        MenuViewModel menu;

        public WebsocketThread(ConcurrentQueue<JToken> printJobQueue, WebsocketClientHandler wsClient, QuasalinAPIClient apiClient) {
            this.wsClient = wsClient;
            this.printJobQueue = printJobQueue;
            this.apiClient = apiClient;

            notification = MenuAccessor.Notification;
            menu = MenuAccessor.Menu;
            messageProcessor = new MessageProcessor(printJobQueue, apiClient);
            reconnectHandler = new ReconnectHandler(this);

            // These handlers are wired before Work connects, so frames and disconnections from the
            // first connection are already handled.
            wsClient.Client.MessageReceived.Subscribe(message => HandleMessage(message));
            wsClient.Client.DisconnectionHappened.Subscribe(info => HandleDisconnect(info));
        }

        protected override void Work()
        {
            thread.Name = "Websocket Thread";

            try
            {
                wsClient.Connect();
            }
            catch (Exception) when (!active)
            {
                return; // Stop disposed the client while it was connecting.
            }
            // NativeClient may be null, so it is checked before its state is read; HandleConnect
            // runs only for an open socket.
            if (wsClient.Client.NativeClient != null && wsClient.Client.NativeClient.State == WebSocketState.Open)
            {
                HandleConnect();
            }

            // The loop ends once Stop clears active, and each pass sleeps 500 ms, so reconnect
            // attempts start at most about twice a second.
            while (active)
            {
                HandleConnection();
                messageProcessor.ClearExpiredSequences();
                messageProcessor.ClearExpiredJobs();
                Thread.Sleep(500);
            }
        }

        public void HandleConnection()
        {
            // An open socket needs nothing here; any other state, or no socket yet, leads to a
            // blocking reconnect followed by a subscribe.
            if (wsClient.Client.NativeClient != null && wsClient.Client.NativeClient.State == WebSocketState.Open)
            {
                return;
            }
            try
            {
                wsClient.Reconnect();
            }
            catch (Exception) when (!active)
            {
                return; // Stop disposed the client while it was reconnecting.
            }
            // HandleConnect repeats its own open check, so a reconnect that returned without
            // opening the socket does not mark the app online.
            HandleConnect();
            reconnectHandler.LockConnection();
        }

        public override void Stop()
        {
            // The loop is stopped before the client is disposed, so no reconnect starts on a
            // disposed client, and a connect that the disposal breaks ends the thread.
            base.Stop();
            reconnectHandler.StopConnection();
            wsClient.Client.Dispose();
        }

        public void HandleConnect()
        {
            Thread.Sleep(500); // Timeout to make sure if failed on initial connection, the error won't show up.
            if(wsClient.Client.NativeClient == null || wsClient.Client.NativeClient.State != WebSocketState.Open)
            {
                return;
            }

            // In this code IsOnline is cleared by HandleDisconnect, so the actions below run once
            // after each drop and are skipped when the connection was already reported online.
            if (menu.IsOnline) return; // Skip connect actions if already online.

            menu.IsOnline = true;
            activityMenu.AddToActivityLog("Successfully connected to the remote server.");

            if (notification.ClickAction == NotificationClickAction.Error)
            {
                notification.RemoveNotification();
            }

            // The update check runs only while reconnectHandler.FirstConnect is true.
            if (reconnectHandler.FirstConnect)
            {
                var updateHandler = new UpdateHandler();
                if (updateHandler.NewerVersionAvailable())
                {
                    var replacementVersion = new JObject { ["version"] = updateHandler.RemoteUpdateVersion };
                    MenuAccessor.Notification.ShowPermanent(Localizer.Localizer.Instance.Translate("updateAvailable", replacementVersion), NotificationClickAction.Update);
                }
            }
            // Resetting here makes the retry limit count only the failed attempts since the last
            // successful connect.
            reconnectHandler.ResetRetries();
        }

        public void HandleDisconnect(DisconnectionInfo info)
        {
            string error = "Unable to connect to server.";
            string? exception = null;

            // ByUser disconnections end here with no log, retry or offline change; types other
            // than Error and ByServer keep the plain message.
            switch (info.Type)
            {
                case DisconnectionType.Error:
                    exception = info.Exception.Message;
                    break;
                case DisconnectionType.ByUser:
                    return;
                case DisconnectionType.ByServer:
                    exception = "API credentials are incorrect";
                    break;
            }

            if (exception != null)
            {
                error += " " + exception;
            }
            // Every disconnect that reaches this point counts as one retry, whether or not the
            // limit is reached.
            reconnectHandler.RetryCount++;

            if (reconnectHandler.RetryLimitReached())
            {
                // The notification is not shown again while an error notification is visible, so
                // further failures past the limit keep the first message and its timestamp.
                if (!MenuAccessor.Notification.Visible || MenuAccessor.Notification.ClickAction != NotificationClickAction.Error)
                {
                    var message = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + ": " + Localizer.Localizer.Instance.Translate("connectionErrorLong");
                    MenuAccessor.Notification.ShowPermanent(message, NotificationClickAction.Error);
                }
            }
            menu.IsOnline = false;
            activityMenu.AddToActivityLog(error);
        }

        public void HandleMessage(ResponseMessage rMessage)
        {
            try
            {
                // Frames under 50 characters that contain "ping" are dropped before parsing, so
                // they never reach the log or the routing below.
                if (rMessage.Text.Length < 50 && rMessage.Text.Contains("ping"))
                {
                    return;
                }
                JObject json = JObject.Parse(rMessage.Text);
                JToken messageData = json["message"];

                if (messageData != null)
                {
                    if (settings.debugMode)
                    {
                        // The text is parsed a second time, so removing base64 changes only the
                        // logged copy and not the messageData routed below.
                        JObject logMessage = JObject.Parse(rMessage.Text);
                        logMessage.Value<JObject>("message")?.Remove("base64"); // Remove base64 field to avoid massive log entries.
                        activityMenu.AddToActivityLog(JsonConvert.SerializeObject(logMessage));
                    }

                    // A hostname naming another machine drops the message; a message with no
                    // hostname is handled on every machine.
                    if (messageData["hostname"] != null && (string)messageData["hostname"] != Environment.MachineName)
                    {
                        return;
                    }

                    // Keys are tested in this order and only the first match is handled, so a
                    // message with both batch_array and print_job_id takes the batch path.
                    if (messageData["batch_array"] != null)
                    {
                        messageProcessor.CreateBatchAndAddToSequence(messageData);
                    }
                    else if (messageData["batch_id"] != null)
                    {
                        messageProcessor.HandleBatch(messageData);
                    }
                    else if (messageData["print_job_id"] != null)
                    {
                        // The job goes to the queue passed in at construction; display_name is
                        // used here only for the menu log.
                        printJobQueue.Enqueue(messageData);
                        printJobMenu.AddToQueuedPrintJobLog((string)messageData["display_name"]);
                    }
                    else if (messageData["name"] != null)
                    {
                        menu.NameText = (string)messageData["name"];
                    }
                    else if (messageData["new_version_available"] != null)
                    {
                        // A missing target_app casts to null and also returns.
                        if ((string)messageData["target_app"] != "dranetix")
                        {
                            return; // Not targetted at me.
                        }
                        activityMenu.AddToActivityLog("Checking for new version of the software..");
                        var updateHandler = new UpdateHandler();
                        if (updateHandler.NewerVersionAvailable())
                        {
                            var replacementVersion = new JObject { ["version"] = updateHandler.RemoteUpdateVersion };
                            MenuAccessor.Notification.ShowPermanent(Localizer.Localizer.Instance.Translate("updateAvailable", replacementVersion), NotificationClickAction.Update);
                        }
                    }
                    else if (messageData["check_connection"] != null)
                    {
                        activityMenu.AddToActivityLog("Checking if connection is properly established..");
                        apiClient.UpdateLastPulse();
                    } 
                    else if (messageData["action"] != null && (string)messageData["action"] == "retrieve_activity_log")
                    {
                        activityMenu.AddToActivityLog("Retrieving content of activity log..");
                        apiClient.UpdateActivityLogContent();
                    }
                }

                // This check is independent of the message field: once the server confirms the
                // subscription, the user info and this machine's pending print jobs are requested.
                if (json["type"] != null && (string)json["type"] == "confirm_subscription")
                {
                    wsClient.RequestUserInfo();
                    wsClient.RequestPrintQueueEntries();
                }
            }
            catch (Exception error)
            {
                // Parse errors and failed casts end here; the frame is logged as unprocessed and
                // the exception does not leave the handler.
                activityMenu.AddToActivityLog("Could not process message. Error: " + error.Message);
            }
        }
    }
}
