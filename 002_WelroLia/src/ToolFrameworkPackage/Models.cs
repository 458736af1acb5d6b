/*
 * The values the tool framework hands around: test states, the framework and per-tool status, the
 * session a run belongs to, test results and history records, version and system information.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ToolFrameworkPackage
{
    public enum State
    {
        ReadyToInstall,
        ReadyToExecute,
        Running,
        Cancelling,
        Cancelled,
        Aborting,
        Aborted,
        ExecutionPassed,
        ExecutionFailed
    }

    /// <summary>
    /// The framework's state at Timestamp (ticks): whether a run is going on, how far it is, and the
    /// staged tests still waiting to run.
    /// </summary>
    public class Status
    {
        public bool Executing { get; set; }
        public bool Cancelling { get; set; }
        public int PercentComplete { get; set; }
        public long RemainingTime { get; set; }
        public long Timestamp { get; set; } = DateTime.Now.Ticks;
        public IEnumerable<Guid> Unstaged { get; set; } = new List<Guid>();
        public List<ToolStatus> Statuses { get; set; } = new List<ToolStatus>();
    }

    public class ToolStatus
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public IEnumerable<string> Instances { get; set; }
        public State State { get; set; }
        public int PercentComplete { get; set; }
    }

    public class ToolAbout
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
    }

    public class SessionData : ISessionContext
    {
        public string SessionId { get; set; }
        public int LaunchPoint { get; set; }
    }

    /// <summary>
    /// What a tool adds to its result; ToolError is its error level when it fails.
    /// </summary>
    public class ToolMetaData
    {
        public int ToolError { get; set; }
    }

    public class TestResult : ITestResult
    {
        public Guid Id { get; set; }
        public string ToolName { get; set; }
        public string ToolVersion { get; set; }
        public string Instance { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public State ExecutionState { get; set; }
        public string LogData { get; set; }
        public ToolMetaData MetaData { get; set; }
    }

    public class HistoryRecord
    {
        public Guid Id { get; set; }
        public string ToolName { get; set; }
        public string ToolVersion { get; set; }
        public string Instance { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime StopTime { get; set; }
        public State Result { get; set; }
        public string ErrorCode { get; set; }
        public string FailureId { get; set; }
        public string FormattedResult { get; set; }
        public int ResultCode { get; set; }
        public int ResultType { get; set; }
        public string LogData { get; set; }
        public JObject MetaData { get; set; }
        public Type MetaDataType { get; set; }
        public DateTime ApplicationStartTime { get; set; }
        public string ExecutableVersion { get; set; }

        [JsonConverter(typeof(ConcreteTypeConverter<SessionData>))]
        public ISessionContext SessionData { get; set; }

        [JsonIgnore]
        public TimeSpan ElapsedTime => StopTime - StartTime;

        [JsonIgnore]
        public string FormattedStartTime => StartTime.ToString("s");
    }

    /// <summary>
    /// The history as the earlier versions kept it in a JSON file; read once to migrate it.
    /// </summary>
    public class History
    {
        public List<HistoryRecord> Records { get; set; } = new List<HistoryRecord>();
    }

    /// <summary>
    /// Reads an interface-typed value as the concrete class T.
    /// </summary>
    public class ConcreteTypeConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            => serializer.Deserialize<T>(reader);

        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            => throw new NotSupportedException();
    }

    public class ExceptionEventArgs
    {
        public string Source { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
    }

    /// <summary>
    /// Data a running tool sends to the page, or a result prompt it asks the page to show.
    /// </summary>
    public class TestDataEventArgs
    {
        public ITool Sender { get; set; }
        public object Data { get; set; }
    }

    public class TraceData : ITraceData
    {
        public string Source { get; set; }
        public string Message { get; set; }
    }

    public class MonitorPacket
    {
        public double CpuTemp { get; set; }
        public double GpuTemp { get; set; }
        public double CpuUtilization { get; set; }
    }

    /// <summary>
    /// What a tool gets for one run: the instance, a time budget, cancellation and the ways to
    /// report progress and send data to the page.
    /// </summary>
    public class ToolExecutionContext
    {
        public string Instance { get; set; }
        public TimeSpan? Duration { get; set; }
        public CancellationToken Cancellation { get; set; }
        public Action<int> ReportProgress { get; set; } = percent => { };
        public Action<object> SendData { get; set; } = data => { };
        public Action<object> PromptResult { get; set; } = data => { };
    }

    /// <summary>
    /// The program's version, with the sprint it was built in counted from the project's start.
    /// </summary>
    public class ApplicationVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int PatchLevel { get; set; }
        public int Revision { get; set; }
        public int Sprint { get; set; }
        public int DaysSinceStartOfSprint { get; set; }
        public DateTime CompileTime { get; set; }

        public static ApplicationVersion FromAssembly(Assembly assembly)
        {
            var version = assembly.GetName().Version;
            return new ApplicationVersion
            {
                Major = version.Major,
                Minor = version.Minor,
                PatchLevel = version.Build,
                Revision = version.Revision,
                CompileTime = File.GetLastWriteTime(assembly.Location)
            };
        }

        public void SetProjectInfo(DateTime projectStart, int sprintDurationInDays)
        {
            var days = Math.Max(0, (int)(CompileTime.Date - projectStart.Date).TotalDays);
            Sprint = days / sprintDurationInDays + 1;
            DaysSinceStartOfSprint = days % sprintDurationInDays;
        }

        public override string ToString() => $"{Major}.{Minor}.{PatchLevel}.{Revision}";
    }

    public class SystemInformation
    {
        public string Model { get; set; }
        public string ProductId { get; set; }
        public string FamilyType { get; set; }
        public string InstalledOSVersion { get; set; }
        public string ServiceVersion { get; set; }
        public string BuildVersion { get; set; }
    }
}
