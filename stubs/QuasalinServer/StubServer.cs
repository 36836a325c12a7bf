// Stand-in for the label-printing service that the print client talks to: its REST API, its
// print server's REST API and the print server's websocket. It is not the real service: it holds
// what it is sent in memory and answers from that, and it prints nothing. Run it with
//   dotnet run --project stubs/QuasalinServer -- --urls http://127.0.0.1:5080 --apiUser demo --apiKey demo-key
// (or STUB_API_USER / STUB_API_KEY). The test labels are the files in labels/.
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuasalinServer
{
    public static class StubServer
    {
        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var config = builder.Configuration;
            var state = new StubState(
                config["apiUser"] ?? Environment.GetEnvironmentVariable("STUB_API_USER") ?? "demo",
                config["apiKey"] ?? Environment.GetEnvironmentVariable("STUB_API_KEY") ?? "demo-key",
                config["accountName"] ?? "Demo Account",
                config["labels"] ?? Path.Combine(AppContext.BaseDirectory, "labels"));
            var app = builder.Build();
            app.UseWebSockets();

            Func<EndpointFilterInvocationContext, EndpointFilterDelegate, ValueTask<object?>> basicAuth = async (context, next) =>
                state.Authorized(context.HttpContext) ? await next(context) : Error(401, "Invalid API credentials");
            var api = app.MapGroup("/api/public/v3").AddEndpointFilter(basicAuth);
            api.MapPost("/desktop_apps/update_printers", async (HttpRequest request) => Json(state.Record("printers", await Body(request))));
            api.MapPost("/desktop_apps/update_last_pulse", async (HttpRequest request) =>
            {
                var body = await Body(request);
                body["last_pulse"] = DateTime.UtcNow.ToString("o");
                return Json(state.Record("pulses", body));
            });
            api.MapPost("/desktop_apps/update_activity_log", async (HttpRequest request) => Json(state.Record("activity_logs", await Body(request))));
            api.MapGet("/available_print_tests", () => Json(new JObject { ["print_tests"] = new JArray(state.PrintTestNames()) }));
            api.MapGet("/print_test", (string? display_name, string? label_format) =>
                state.PrintTest(display_name + "." + label_format, display_name, label_format) is JObject test
                    ? Json(new JObject { ["print_test"] = test })
                    : Error(404, $"No print test {display_name} in format {label_format}"));
            api.MapGet("/zpl_setup", () => Json(new JObject { ["print_test"] = state.PrintTest("zpl_setup.zpl", "ZPL configuration", "zpl") }));
            api.MapGet("/generic_get_request", (HttpRequest request) => state.GetRecords(Query(request)));
            api.MapPost("/generic_post_request", async (HttpRequest request) => state.AddRecord(await Body(request)));
            api.MapPut("/generic_put_request", async (HttpRequest request) => state.UpdateRecord(await Body(request)));
            api.MapDelete("/generic_delete_request", (HttpRequest request) => state.DeleteRecord(Query(request)));

            var ps = app.MapGroup("/ps/api").AddEndpointFilter(basicAuth);
            ps.MapGet("/print_jobs", (string? batch_id, string? client_print_id) =>
                state.FindJob(batch_id, client_print_id) is JObject job
                    ? Json(new JObject { ["print_job"] = job })
                    : Error(404, $"No print job {client_print_id} in batch {batch_id}"));

            app.Map("/websocket", async (HttpContext context) =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    return Error(400, "Websocket requests only");
                }
                using var socket = await context.WebSockets.AcceptWebSocketAsync();
                await new SocketSession(socket, state).Run(
                    state.Accepts(context.Request.Cookies["api_user"], context.Request.Cookies["api_key"]), context.RequestAborted);
                return Results.Empty;
            });

            app.MapPost("/stub/print_jobs", async (HttpRequest request) => Json(await state.AddJob(await Body(request))));
            app.MapPost("/stub/messages", async (HttpRequest request) =>
                Json(new JObject { ["sent"] = await state.Broadcast(await Body(request)) }));
            app.MapGet("/stub/state", () => Json(state.Snapshot()));
            return app;
        }

        internal static IResult Json(JToken body, int status = 200)
        {
            return Results.Content(body.ToString(Formatting.None), "application/json", Encoding.UTF8, status);
        }

        internal static IResult Error(int status, string message)
        {
            return Json(new JObject { ["error"] = message }, status);
        }

        private static async Task<JObject> Body(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            return JObject.Parse(await reader.ReadToEndAsync());
        }

        private static JObject Query(HttpRequest request)
        {
            var query = new JObject();
            foreach (var pair in request.Query)
            {
                query[pair.Key] = pair.Value.ToString();
            }
            return query;
        }
    }

    /// <summary>
    /// One websocket connection, speaking the channel frames the client uses.
    /// </summary>
    internal class SocketSession
    {
        private readonly WebSocket socket;
        private readonly StubState state;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        public string? Identifier { get; private set; }

        public SocketSession(WebSocket socket, StubState state)
        {
            this.socket = socket;
            this.state = state;
        }

        public async Task Run(bool accepted, CancellationToken cancel)
        {
            if (!accepted)
            {
                await socket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "Invalid API credentials", cancel);
                return;
            }

            await Send(new JObject { ["type"] = "welcome" });
            using var stopPings = CancellationTokenSource.CreateLinkedTokenSource(cancel);
            _ = Task.Run(async () =>
            {
                while (!stopPings.IsCancellationRequested && socket.State == WebSocketState.Open)
                {
                    await Task.Delay(3000, stopPings.Token);
                    await Send(new JObject { ["type"] = "ping", ["message"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
                }
            });

            try
            {
                var buffer = new byte[64 * 1024];
                while (socket.State == WebSocketState.Open)
                {
                    var text = new StringBuilder();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(buffer, cancel);
                        text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    } while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        break;
                    }
                    await Handle(JObject.Parse(text.ToString()));
                }
            }
            catch (Exception) when (socket.State != WebSocketState.Open)
            {
                // The client went away.
            }
            finally
            {
                stopPings.Cancel();
                state.Unsubscribe(this);
            }
        }

        private async Task Handle(JObject frame)
        {
            string identifier = (string?)frame["identifier"] ?? "";
            switch ((string?)frame["command"])
            {
                case "subscribe":
                    Identifier = identifier;
                    state.Subscribe(this);
                    await Send(new JObject { ["identifier"] = identifier, ["type"] = "confirm_subscription" });
                    break;
                case "message":
                    var data = JObject.Parse((string?)frame["data"] ?? "{}");
                    string? message = (string?)data["message"];
                    switch ((string?)data["action"])
                    {
                        case "request_user_info":
                            await Send(new JObject { ["identifier"] = identifier, ["message"] = new JObject { ["name"] = state.AccountName } });
                            break;
                        case "request_print_jobs":
                            foreach (var job in state.PendingJobs(message))
                            {
                                await Send(new JObject { ["identifier"] = identifier, ["message"] = job });
                            }
                            break;
                        case "confirm_print":
                            state.Confirm(message);
                            break;
                    }
                    break;
            }
        }

        public async Task Send(JObject frame)
        {
            await sendLock.WaitAsync();
            try
            {
                if (socket.State == WebSocketState.Open)
                {
                    await socket.SendAsync(Encoding.UTF8.GetBytes(frame.ToString(Formatting.None)), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
            finally
            {
                sendLock.Release();
            }
        }
    }
}
