// What the service stand-in holds, in memory: recorded client reports, generic records, print
// jobs and the subscribed sockets. See StubServer.cs.
using System.Text;
using Newtonsoft.Json.Linq;

namespace QuasalinServer
{
    internal class StubState
    {
        private readonly object stateLock = new object();
        private readonly string apiUser, apiKey, labelFolder;
        private readonly JObject reports = new JObject { ["printers"] = new JObject(), ["pulses"] = new JObject(), ["activity_logs"] = new JObject(), ["print_job_requests"] = new JObject() };
        private readonly Dictionary<string, JObject> records = new Dictionary<string, JObject>();
        private readonly List<JObject> jobs = new List<JObject>();
        private readonly List<SocketSession> sessions = new List<SocketSession>();
        private int nextRecordId = 1;

        public string AccountName { get; }

        public StubState(string apiUser, string apiKey, string accountName, string labelFolder)
        {
            this.apiUser = apiUser;
            this.apiKey = apiKey;
            this.labelFolder = labelFolder;
            AccountName = accountName;
        }

        public bool Accepts(string? user, string? key) => user == apiUser && key == apiKey;

        /// <summary>
        /// Checks the request's Basic credentials.
        /// </summary>
        public bool Authorized(HttpContext context)
        {
            string header = context.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic "))
            {
                return false;
            }
            string[] pair = Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
            return pair.Length == 2 && Accepts(pair[0], pair[1]);
        }

        /// <summary>
        /// Keeps the latest report of a kind by host name and answers it.
        /// </summary>
        public JObject Record(string kind, JObject body)
        {
            lock (stateLock)
            {
                reports[kind]![(string?)body["host_name"] ?? ""] = body;
                return body;
            }
        }

        public IEnumerable<string> PrintTestNames()
        {
            return Directory.GetFiles(labelFolder).Select(Path.GetFileNameWithoutExtension)
                .Where(name => name != "zpl_setup").Distinct().OrderBy(name => name)!;
        }

        public JObject? PrintTest(string fileName, string? displayName, string? labelFormat)
        {
            string path = Path.Combine(labelFolder, Path.GetFileName(fileName));
            if (!File.Exists(path))
            {
                return null;
            }
            return new JObject
            {
                ["print_job_id"] = "test",
                ["display_name"] = displayName,
                ["label_format"] = labelFormat,
                ["base64"] = Convert.ToBase64String(File.ReadAllBytes(path)),
            };
        }

        public IResult AddRecord(JObject body)
        {
            lock (stateLock)
            {
                var record = Fields(body);
                record["id"] = (nextRecordId++).ToString();
                records[(string)record["id"]!] = record;
                return StubServer.Json(record);
            }
        }

        /// <summary>
        /// The record with the query's id, or all records whose fields match the query.
        /// </summary>
        public IResult GetRecords(JObject query)
        {
            lock (stateLock)
            {
                var fields = Fields(query);
                if (fields["id"] != null)
                {
                    return records.TryGetValue((string)fields["id"]!, out var record) ? StubServer.Json(record) : UnknownRecord(fields);
                }
                var matches = records.Values.Where(record => fields.Properties().All(field => (string?)record[field.Name] == (string?)field.Value));
                return StubServer.Json(new JObject { ["records"] = new JArray(matches) });
            }
        }

        public IResult UpdateRecord(JObject body)
        {
            lock (stateLock)
            {
                var fields = Fields(body);
                if (fields["id"] == null || !records.TryGetValue((string)fields["id"]!, out var record))
                {
                    return UnknownRecord(fields);
                }
                record.Merge(fields);
                return StubServer.Json(record);
            }
        }

        public IResult DeleteRecord(JObject query)
        {
            lock (stateLock)
            {
                var fields = Fields(query);
                if (fields["id"] == null || !records.Remove((string)fields["id"]!, out var record))
                {
                    return UnknownRecord(fields);
                }
                return StubServer.Json(record);
            }
        }

        private static IResult UnknownRecord(JObject fields)
        {
            return StubServer.Error(404, $"No record with id {fields["id"]}");
        }

        /// <summary>
        /// A request's fields less the client's method and response_format.
        /// </summary>
        private static JObject Fields(JObject request)
        {
            var fields = (JObject)request.DeepClone();
            fields.Remove("method");
            fields.Remove("response_format");
            if (fields["id"] != null)
            {
                fields["id"] = fields["id"]!.ToString();
            }
            return fields;
        }

        /// <summary>
        /// Holds a job sent by the person running the stand-in; one outside a batch goes to every
        /// subscribed socket at once.
        /// </summary>
        public async Task<JObject> AddJob(JObject job)
        {
            if (job["file"] != null)
            {
                job["base64"] = Convert.ToBase64String(File.ReadAllBytes((string)job["file"]!));
                job.Remove("file");
            }
            job["print_job_id"] ??= Guid.NewGuid().ToString("N").Substring(0, 12);
            job["confirmed"] = false;
            lock (stateLock)
            {
                jobs.Add(job);
            }
            if (job["batch_id"] == null)
            {
                await Broadcast(Message(job));
            }
            return job;
        }

        public JObject? FindJob(string? batchId, string? printJobId)
        {
            lock (stateLock)
            {
                var job = jobs.FirstOrDefault(j => (string?)j["batch_id"] == batchId && (string?)j["print_job_id"] == printJobId);
                return job == null ? null : Message(job);
            }
        }

        /// <summary>
        /// The unconfirmed jobs outside batches for the host, or for no host; counts the requests.
        /// </summary>
        public List<JObject> PendingJobs(string? hostName)
        {
            lock (stateLock)
            {
                reports["print_job_requests"]![hostName ?? ""] = ((int?)reports["print_job_requests"]![hostName ?? ""] ?? 0) + 1;
                return jobs.Where(j => !(bool)j["confirmed"]! && j["batch_id"] == null
                    && (j["hostname"] == null || (string?)j["hostname"] == hostName)).Select(Message).ToList();
            }
        }

        public void Confirm(string? printJobId)
        {
            lock (stateLock)
            {
                foreach (var job in jobs.Where(j => (string?)j["print_job_id"] == printJobId))
                {
                    job["confirmed"] = true;
                }
            }
        }

        /// <summary>
        /// A job as the client receives it, without the stand-in's own bookkeeping.
        /// </summary>
        private static JObject Message(JObject job)
        {
            var message = (JObject)job.DeepClone();
            message.Remove("confirmed");
            return message;
        }

        public void Subscribe(SocketSession session)
        {
            lock (stateLock)
            {
                if (!sessions.Contains(session))
                {
                    sessions.Add(session);
                }
            }
        }

        public void Unsubscribe(SocketSession session)
        {
            lock (stateLock)
            {
                sessions.Remove(session);
            }
        }

        /// <summary>
        /// Sends the object as a frame's message to every subscribed socket; answers how many.
        /// </summary>
        public async Task<int> Broadcast(JObject message)
        {
            List<SocketSession> subscribed;
            lock (stateLock)
            {
                subscribed = sessions.ToList();
            }
            foreach (var session in subscribed)
            {
                await session.Send(new JObject { ["identifier"] = session.Identifier, ["message"] = message });
            }
            return subscribed.Count;
        }

        public JObject Snapshot()
        {
            lock (stateLock)
            {
                var snapshot = (JObject)reports.DeepClone();
                snapshot["confirmed_jobs"] = new JArray(jobs.Where(j => (bool)j["confirmed"]!).Select(j => j["print_job_id"]));
                snapshot["pending_jobs"] = new JArray(jobs.Where(j => !(bool)j["confirmed"]!).Select(j => j["print_job_id"]));
                snapshot["records"] = new JArray(records.Values);
                snapshot["subscribed_sockets"] = sessions.Count;
                return snapshot;
            }
        }
    }
}
