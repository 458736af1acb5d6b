/*
 * The tool framework's contracts: what a diagnostic tool, a group, the director, the platform and
 * the system information offer, and what the framework itself answers to the web API, the
 * session runner and the windows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ToolFrameworkPackage
{
    /// <summary>
    /// A diagnostic test. Execute runs it once for the instance chosen, reporting progress and data
    /// through the context, and returns its result.
    /// </summary>
    public interface ITool
    {
        Guid Id { get; }
        string ToolName { get; }
        string ToolVersion { get; }
        string Description { get; }
        string Instructions { get; }
        string AdditionalInfo { get; }
        string GuiHtml { get; }
        string GuiJavascript { get; }
        IEnumerable<string> Instances { get; }
        string Instance { get; set; }

        /// <summary>True when the test applies to this system.</summary>
        bool ExPreInstall();

        ITestResult Execute(ToolExecutionContext context);

        /// <summary>Data the page sends to a running test.</summary>
        void ReceiveTestEvent(string data);
    }

    /// <summary>
    /// A tool the platform's tool manager keeps under its item type for discovery.
    /// </summary>
    public interface ILoadableTool
    {
        string ItemType { get; }
    }

    public interface ILoadableToolManager
    {
        Task RegisterDiscoveryTool(string itemType, ILoadableTool tool);
    }

    public interface IToolGroup
    {
        string InvariantName { get; set; }
        string LocalizedName { get; set; }
        bool IsView { get; set; }
        List<ITool> Tools { get; set; }
    }

    public class ToolGroup : IToolGroup
    {
        public string InvariantName { get; set; }
        public string LocalizedName { get; set; }
        public bool IsView { get; set; }
        public List<ITool> Tools { get; set; } = new List<ITool>();
    }

    public interface IDirector
    {
        IEnumerable<ITool> Tools { get; }
        IEnumerable<IToolGroup> ToolGroups();
        bool IsLaunchable(IEnumerable<ITool> staged, ITool candidate);
    }

    public interface IToolContext
    {
        ITool Tool { get; }
        bool Staged { get; }
        State State { get; }
        int PercentComplete { get; }
    }

    public interface ITestResult
    {
        Guid Id { get; }
        string ToolName { get; }
        string ToolVersion { get; }
        string Instance { get; }
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        State ExecutionState { get; }
        string LogData { get; }
        ToolMetaData MetaData { get; }
    }

    public interface ITraceData
    {
        string Source { get; set; }
        string Message { get; set; }
    }

    public interface IException
    {
        void FireExceptionRaised(string source, string message, string stackTrace = null);
    }

    public interface ISessionContext
    {
        string SessionId { get; }
        int LaunchPoint { get; }
    }

    public interface ILogWriter
    {
        void WriteLog(IEnumerable<HistoryRecord> records);
    }

    public interface IHistory
    {
        IEnumerable<HistoryRecord> Records { get; }
        IEnumerable<HistoryRecord> GetRecords(ISessionContext sessionContext);
        IEnumerable<HistoryRecord> GetRecords(DateTime start, DateTime end);
        void LogReading(IEnumerable<ITestResult> results, ISessionContext session = null);
        bool? GetLastResult(Guid id);
        Task Flush();
    }

    public interface IWmi
    {
        /// <summary>Runs a WQL query in a namespace and returns each object's properties.</summary>
        IEnumerable<IDictionary<string, object>> Query(string scope, string query);
    }

    public interface IWmiManager
    {
        IWmi WmiHandle { get; }
    }

    public interface IPlatform
    {
        string AppDataPath { get; }
        bool IsRunningAsUWP { get; }
        string GetProgramName();
        string GetFullLogPath(string cso, string extension);
        void WriteLogFile(string text, string cso, string extension);
    }

    public interface ILocalizeContext
    {
        string Language { get; set; }
    }

    public interface ISystemInfo
    {
        ApplicationVersion ApplicationVersion { get; }
        DateTime ApplicationStartTime { get; }
        bool IsDeveloperFlag { get; }
        string SerialNumber { get; }
        string BiosVersion { get; }
        string Product { get; }
        SystemInformation SystemInformation { get; }
    }

    public interface ILocalizedSystemInfo
    {
        IDictionary<string, string> LocalizedSystemInfo { get; }
    }

    /// <summary>
    /// What the customer-engagement (CEEment) log writes about the system.
    /// </summary>
    public interface ICeementSystem
    {
        string SerialNumber { get; }
        string Product { get; }
        string BiosVersion { get; }
    }

    public interface IBattery
    {
        string DeviceId { get; }
        string Name { get; }
        int EstimatedChargeRemaining { get; }
        int Status { get; }
    }

    public interface IToolFramework : IException
    {
        IPlatform Platform { get; }
        IDirector Director { get; }
        IHistory History { get; set; }
        ToolLoader ToolLoader { get; }
        string CSOSession { get; set; }
        string AgentSession { get; set; }
        bool ToolsCompletedExecution { get; }

        IEnumerable<ToolAbout> ToolsAbout();
        Status GetStatus();
        IEnumerable<ToolStatus> GetToolStatus();
        ITool Tool(Guid id);
        bool Stage(Guid id);
        bool UnStage(Guid id);
        void Execute();
        void Execute(TimeSpan duration);
        void Execute(ISessionContext session);
        void Abort();
        void Cancel(string message = null);
        void FireTestEvent(Guid id, string data);
        void FireTraceEvent(ITraceData trace);
        string LogFile(Guid id);
        double GetCpuTemp();
        double GetGpuTemp();
        double GetCpuUtilization();
    }
}
