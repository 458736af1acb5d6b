/*
 * Runs the diagnostic tools. Tests are staged by Id, then executed one after another on a
 * background task; each reports progress through its context and returns a result, which the
 * framework writes to the tool's log file and, once the run ends, hands to the history as one
 * reading. Cancel stops the whole run, Abort only the test that is running. The staged list is kept
 * on disk while a run goes on, so a run cut short can be staged again at the next start. Exceptions,
 * test data, result prompts and trace messages reach their listeners as observable events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ToolFrameworkPackage
{
    public class ToolFramework : IToolFramework
    {
        readonly Subject<ExceptionEventArgs> exceptionRaised = new Subject<ExceptionEventArgs>();
        readonly Subject<TestDataEventArgs> testDataReceived = new Subject<TestDataEventArgs>();
        readonly Subject<TestDataEventArgs> testResultPrompt = new Subject<TestDataEventArgs>();
        readonly Subject<ITraceData> trace = new Subject<ITraceData>();
        readonly List<Guid> stagingOrder = new List<Guid>();
        readonly object runLock = new object();
        CancellationTokenSource runCancellation = new CancellationTokenSource();
        CancellationTokenSource toolCancellation = new CancellationTokenSource();
        List<ToolContext> running = new List<ToolContext>();
        TimeSpan? runDuration;
        DateTime runStart;

        public ToolFramework(IPlatform platform, IDirector director, ISystemInfo systemInfo)
        {
            Platform = platform;
            Director = director;
            SystemInfo = systemInfo;
        }

        public IPlatform Platform { get; }
        public IDirector Director { get; }
        public ISystemInfo SystemInfo { get; }
        public IHistory History { get; set; }
        public ToolLoader ToolLoader { get; } = new ToolLoader();
        public string CSOSession { get; set; } = string.Empty;
        public string AgentSession { get; set; } = string.Empty;

        public IObservable<ExceptionEventArgs> ExceptionRaised => exceptionRaised;
        public IObservable<TestDataEventArgs> TestDataReceivedEvent => testDataReceived;
        public IObservable<TestDataEventArgs> FireTestResultPromptEvent => testResultPrompt;
        public IObservable<ITraceData> TraceEvent => trace;

        public bool Executing { get; private set; }
        public bool Cancelling { get; private set; }
        public bool ToolsCompletedExecution => !Executing;

        string NonVolatileStorage => Path.Combine(Platform.AppDataPath, "staged.json");

        public bool NonVolatileStorageExists => File.Exists(NonVolatileStorage);

        /// <summary>
        /// Stages again the tests of a run that did not end, and forgets that run.
        /// </summary>
        public void RestoreNonVolatileStorage()
        {
            var staged = JsonConvert.DeserializeObject<List<Guid>>(File.ReadAllText(NonVolatileStorage)) ?? new List<Guid>();
            File.Delete(NonVolatileStorage);
            staged.ForEach(id => Stage(id));
        }

        public IEnumerable<ToolAbout> ToolsAbout()
        {
            return ToolLoader.Contexts().Select(c => new ToolAbout { Id = c.Tool.Id, Name = c.Tool.ToolName, Version = c.Tool.ToolVersion });
        }

        public ITool Tool(Guid id) => ToolLoader.Context(id)?.Tool;

        public IEnumerable<ToolStatus> GetToolStatus() => ToolLoader.Contexts().Select(StatusOf);

        static ToolStatus StatusOf(ToolContext c) => new ToolStatus
        {
            Id = c.Tool.Id,
            Name = c.Tool.ToolName,
            Instances = c.Tool.Instances,
            State = c.State,
            PercentComplete = c.PercentComplete
        };

        /// <summary>
        /// Stages a loaded test that the director lets run beside those already staged.
        /// </summary>
        public bool Stage(Guid id)
        {
            var context = ToolLoader.Context(id);
            if (context == null) return false;
            lock (stagingOrder)
            {
                var staged = stagingOrder.Select(s => ToolLoader.Context(s)?.Tool).Where(t => t != null).ToList();
                if (Director != null && !Director.IsLaunchable(staged, context.Tool)) return false;
                if (!stagingOrder.Contains(id)) stagingOrder.Add(id);
            }
            context.Staged = true;
            context.State = State.ReadyToExecute;
            context.PercentComplete = 0;
            return true;
        }

        public bool UnStage(Guid id)
        {
            var context = ToolLoader.Context(id);
            if (context == null) return false;
            lock (stagingOrder)
            {
                stagingOrder.Remove(id);
            }
            context.Staged = false;
            if (context.State == State.ReadyToExecute) context.State = State.ReadyToInstall;
            return true;
        }

        public Status GetStatus()
        {
            List<Guid> waiting;
            lock (stagingOrder)
            {
                waiting = stagingOrder.ToList();
            }
            var run = running;
            var percent = run.Count == 0 ? 0 : run.Sum(c => c.PercentComplete) / run.Count;
            long remaining = 0;
            if (Executing && runDuration.HasValue)
            {
                remaining = Math.Max(0, (long)(runDuration.Value - (DateTime.Now - runStart)).TotalMilliseconds);
            }
            return new Status
            {
                Executing = Executing,
                Cancelling = Cancelling,
                PercentComplete = percent,
                RemainingTime = remaining,
                Timestamp = DateTime.Now.Ticks,
                Unstaged = waiting,
                Statuses = ToolLoader.Contexts().Where(c => c.Staged || run.Contains(c)).Select(StatusOf).ToList()
            };
        }

        public void Execute() => Execute(null, null);

        public void Execute(TimeSpan duration) => Execute(duration, null);

        public void Execute(ISessionContext session) => Execute(null, session);

        /// <summary>
        /// Starts a run of the staged tests unless one is going on already.
        /// </summary>
        void Execute(TimeSpan? duration, ISessionContext session)
        {
            lock (runLock)
            {
                if (Executing) return;
                lock (stagingOrder)
                {
                    running = stagingOrder.Select(ToolLoader.Context).Where(c => c != null).ToList();
                }
                if (running.Count == 0) return;
                Executing = true;
                Cancelling = false;
                runDuration = duration;
                runStart = DateTime.Now;
                runCancellation = new CancellationTokenSource();
                File.WriteAllText(NonVolatileStorage, JsonConvert.SerializeObject(running.Select(c => c.Tool.Id)));
            }
            var contexts = running;
            Task.Run(() => Run(contexts, duration, session));
        }

        void Run(List<ToolContext> contexts, TimeSpan? duration, ISessionContext session)
        {
            var results = new List<ITestResult>();
            try
            {
                foreach (var context in contexts)
                {
                    if (runCancellation.IsCancellationRequested) break;
                    toolCancellation = CancellationTokenSource.CreateLinkedTokenSource(runCancellation.Token);
                    var result = RunTool(context, duration, toolCancellation.Token);
                    results.Add(result);
                    context.State = result.ExecutionState;
                    context.PercentComplete = 100;
                    UnStage(context.Tool.Id);
                    WriteToolLog(result);
                }
                History?.LogReading(results, session);
            }
            catch (Exception e)
            {
                FireExceptionRaised("ToolFramework", e.Message, e.StackTrace);
            }
            finally
            {
                if (File.Exists(NonVolatileStorage)) File.Delete(NonVolatileStorage);
                Cancelling = false;
                Executing = false;
            }
        }

        ITestResult RunTool(ToolContext context, TimeSpan? duration, CancellationToken cancellation)
        {
            var tool = context.Tool;
            var start = DateTime.Now;
            context.State = State.Running;
            context.PercentComplete = 0;
            try
            {
                var result = tool.Execute(new ToolExecutionContext
                {
                    Instance = tool.Instance,
                    Duration = duration,
                    Cancellation = cancellation,
                    ReportProgress = percent => context.PercentComplete = Math.Max(0, Math.Min(100, percent)),
                    SendData = data => testDataReceived.OnNext(new TestDataEventArgs { Sender = tool, Data = data }),
                    PromptResult = data => testResultPrompt.OnNext(new TestDataEventArgs { Sender = tool, Data = data })
                });
                if (result != null) return result;
                throw new InvalidOperationException($"{tool.ToolName} returned no result");
            }
            catch (Exception e)
            {
                FireExceptionRaised(tool.ToolName, e.Message, e.StackTrace);
                return new TestResult
                {
                    Id = tool.Id,
                    ToolName = tool.ToolName,
                    ToolVersion = tool.ToolVersion,
                    Instance = tool.Instance,
                    StartTime = start,
                    EndTime = DateTime.Now,
                    ExecutionState = State.ExecutionFailed,
                    LogData = e.Message
                };
            }
        }

        string ToolLogPath(Guid id) => Platform.GetFullLogPath(CSOSession, $".{id}.log");

        void WriteToolLog(ITestResult result)
        {
            try
            {
                Platform.WriteLogFile(result.LogData ?? string.Empty, CSOSession, $".{result.Id}.log");
            }
            catch (Exception e)
            {
                FireExceptionRaised("ToolFramework", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// The log the tool's last run wrote, or an empty string.
        /// </summary>
        public string LogFile(Guid id)
        {
            var path = ToolLogPath(id);
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        /// <summary>
        /// Stops the test that is running; the run goes on with the next one.
        /// </summary>
        public void Abort()
        {
            var current = running.FirstOrDefault(c => c.State == State.Running);
            if (current != null) current.State = State.Aborting;
            toolCancellation.Cancel();
        }

        /// <summary>
        /// Stops the run: the test that is running and those still waiting.
        /// </summary>
        public void Cancel(string message = null)
        {
            if (!Executing) return;
            Cancelling = true;
            if (!string.IsNullOrEmpty(message)) FireTraceEvent(new TraceData { Source = "ToolFramework", Message = message });
            runCancellation.Cancel();
        }

        public void FireTestEvent(Guid id, string data)
        {
            Tool(id)?.ReceiveTestEvent(data);
        }

        public void FireTraceEvent(ITraceData trace)
        {
            this.trace.OnNext(trace);
        }

        public void FireExceptionRaised(string source, string message)
        {
            FireExceptionRaised(source, message, null);
        }

        public void FireExceptionRaised(string source, string message, string stackTrace = null)
        {
            exceptionRaised.OnNext(new ExceptionEventArgs { Source = source, Message = message, StackTrace = stackTrace });
        }

        IWmi Wmi => (Platform as IWmiManager)?.WmiHandle;

        /// <summary>
        /// The first thermal zone's temperature in degrees Celsius (WMI gives tenths of kelvin), or 0.
        /// </summary>
        public double GetCpuTemp()
        {
            var zone = Wmi?.Query(@"root\WMI", "SELECT CurrentTemperature FROM MSAcpi_ThermalZoneTemperature").FirstOrDefault();
            return zone == null ? 0 : Math.Round(Convert.ToDouble(zone["CurrentTemperature"]) / 10 - 273.15, 1);
        }

        /// <summary>
        /// Windows reports no graphics temperature through WMI, so this is 0.
        /// </summary>
        public double GetGpuTemp()
        {
            return 0;
        }

        /// <summary>
        /// The average load of the processors in percent.
        /// </summary>
        public double GetCpuUtilization()
        {
            var loads = Wmi?.Query(@"root\cimv2", "SELECT LoadPercentage FROM Win32_Processor")
                .Select(p => Convert.ToDouble(p["LoadPercentage"])).ToList();
            return loads == null || loads.Count == 0 ? 0 : loads.Average();
        }
    }
}
