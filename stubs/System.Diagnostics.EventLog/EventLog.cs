/*
 * Stand-in for the Windows event log and its reader (System.Diagnostics.EventLog and
 * System.Diagnostics.Eventing.Reader), which Mono lacks or cannot change. Compiled into the
 * program where the OS is not Windows, so these types take the place of the framework's.
 * Entries are kept on disk, one JSON line each, in <store>/<log name>.log, where the store is
 * $EVENTLOG_STANDIN_STORE or "eventlog" in the local application data folder. Queries answer the
 * XPath forms the program uses: a provider name, an event id and an event data value.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace System.Diagnostics
{
    public class EventLog : IDisposable
    {
        internal static string Store
        {
            get
            {
                string store = Environment.GetEnvironmentVariable("EVENTLOG_STANDIN_STORE")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "eventlog");
                Directory.CreateDirectory(store);
                return store;
            }
        }

        private static string SourcesFile => Path.Combine(Store, "sources.json");

        internal static string LogFile(string logName) => Path.Combine(Store, logName.Replace('/', '_') + ".log");

        private static Dictionary<string, string> Sources =>
            File.Exists(SourcesFile) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(SourcesFile)) : new Dictionary<string, string>();

        public static bool Exists(string logName) => File.Exists(LogFile(logName)) || Sources.ContainsValue(logName);

        public static bool SourceExists(string source) => Sources.ContainsKey(source);

        public static void CreateEventSource(string source, string logName)
        {
            var sources = Sources;
            sources[source] = logName;
            File.WriteAllText(SourcesFile, JsonConvert.SerializeObject(sources));
        }

        private readonly string logName;

        public EventLog(string logName)
        {
            this.logName = logName;
        }

        public string Source { get; set; }

        public OverflowAction OverflowAction { get; private set; } = OverflowAction.OverwriteAsNeeded;

        public void ModifyOverflowPolicy(OverflowAction action, int retentionDays) => OverflowAction = action;

        public void WriteEvent(EventInstance instance, params object[] values)
        {
            var record = new Eventing.Reader.EventRecord
            {
                Id = (int)instance.InstanceId,
                ProviderName = Source,
                LogName = logName,
                Level = instance.EntryType.ToString(),
                TimeCreated = DateTime.Now,
                Properties = values.Select(v => new Eventing.Reader.EventProperty { Value = v?.ToString() }).ToList()
            };
            lock (typeof(EventLog))
            {
                File.AppendAllText(LogFile(logName), JsonConvert.SerializeObject(record) + "\n");
            }
        }

        public void Dispose() { }
    }
}

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType { LogName, FilePath }

    public class EventProperty
    {
        public object Value { get; set; }
    }

    public class EventRecord : IDisposable
    {
        public int Id { get; set; }
        public string ProviderName { get; set; }
        public string LogName { get; set; }
        public string Level { get; set; }
        public DateTime? TimeCreated { get; set; }
        public IList<EventProperty> Properties { get; set; } = new List<EventProperty>();

        public void Dispose() { }
    }

    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }

        public string Path { get; }
        public string Query { get; }
        public bool ReverseDirection { get; set; }
    }

    public class EventLogReader : IDisposable
    {
        private readonly Queue<EventRecord> records;

        public EventLogReader(EventLogQuery query)
        {
            string file = EventLog.LogFile(query.Path);
            var all = File.Exists(file)
                ? File.ReadAllLines(file).Where(l => l.Length > 0).Select(JsonConvert.DeserializeObject<EventRecord>)
                : Enumerable.Empty<EventRecord>();
            string provider = Regex.Match(query.Query, @"Provider\[@Name='([^']*)'\]").Groups[1].Value;
            string id = Regex.Match(query.Query, @"EventID=(\d+)").Groups[1].Value;
            string data = Regex.Match(query.Query, @"Data='([^']*)'").Groups[1].Value;
            all = all.Where(r => (provider == "" || r.ProviderName == provider) && (id == "" || r.Id.ToString() == id)
                && (data == "" || r.Properties.Any(p => p.Value as string == data)));
            records = new Queue<EventRecord>(query.ReverseDirection ? all.Reverse() : all);
        }

        public EventRecord ReadEvent() => records.Count > 0 ? records.Dequeue() : null;

        public void Dispose() { }
    }
}
