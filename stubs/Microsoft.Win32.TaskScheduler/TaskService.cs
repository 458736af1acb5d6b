/*
 * Stand-in for the Windows Task Scheduler service as Microsoft.Win32.TaskScheduler reaches it,
 * which exists only on Windows. Registered tasks (path, definition, triggers, actions, enabled
 * state) are kept as JSON in a file (TASKSCHEDULER_STANDIN_STORE, else scheduled-tasks.json in
 * the user's local application data), so they stay between calls and runs. Nothing is run at
 * the trigger times: the next run time is worked out from the triggers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Microsoft.Win32.TaskScheduler
{
    public sealed class TaskService : System.IDisposable
    {
        static readonly JsonSerializerSettings json = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        internal static string StorePath => System.Environment.GetEnvironmentVariable("TASKSCHEDULER_STANDIN_STORE") ??
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "scheduled-tasks.json");

        internal static Dictionary<string, TaskDefinition> Load() => File.Exists(StorePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, TaskDefinition>>(File.ReadAllText(StorePath), json)
            : new Dictionary<string, TaskDefinition>();

        internal static void Save(Dictionary<string, TaskDefinition> tasks)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            File.WriteAllText(StorePath, JsonConvert.SerializeObject(tasks, Formatting.Indented, json));
        }

        public TaskFolder RootFolder { get; } = new TaskFolder();

        public TaskDefinition NewTask() => new TaskDefinition();

        public Task[] FindAllTasks(Regex filter, bool searchAllFolders = true) =>
            Load().Where(t => filter.IsMatch(Task.NameOf(t.Key))).Select(t => new Task(t.Key, t.Value)).ToArray();

        public Task FindTask(string name, bool searchAllFolders = true) =>
            Load().Where(t => Task.NameOf(t.Key) == name).Select(t => new Task(t.Key, t.Value)).FirstOrDefault();

        public void Dispose() { }
    }

    public class TaskFolder
    {
        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            path = "\\" + path.TrimStart('\\');
            var tasks = TaskService.Load();
            tasks[path] = definition;
            TaskService.Save(tasks);
            return new Task(path, definition);
        }

        public void DeleteTask(string path)
        {
            var tasks = TaskService.Load();
            if (!tasks.Remove(path)) throw new FileNotFoundException("The system cannot find the file specified.", path);
            TaskService.Save(tasks);
        }
    }

    public class Task
    {
        internal Task(string path, TaskDefinition definition)
        {
            Path = path;
            Definition = definition;
        }

        internal static string NameOf(string path) => path.Substring(path.LastIndexOf('\\') + 1);

        public string Path { get; }
        public string Name => NameOf(Path);
        public TaskDefinition Definition { get; }

        public bool Enabled
        {
            get => Definition.Settings.Enabled;
            set => Definition.Settings.Enabled = value;
        }

        /// <summary>The earliest time a trigger fires from now on; MinValue when none will.</summary>
        public System.DateTime NextRunTime
        {
            get
            {
                if (!Enabled) return System.DateTime.MinValue;
                var next = Definition.Triggers.Where(t => t.Enabled).Select(t => t.NextAfter(System.DateTime.Now)).Where(t => t.HasValue).Select(t => t.Value);
                return next.Any() ? next.Min() : System.DateTime.MinValue;
            }
        }

        public void RegisterChanges()
        {
            var tasks = TaskService.Load();
            tasks[Path] = Definition;
            TaskService.Save(tasks);
        }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; set; } = new RegistrationInfo();
        public TriggerCollection Triggers { get; set; } = new TriggerCollection();
        public ActionCollection Actions { get; set; } = new ActionCollection();
        public TaskPrincipal Principal { get; set; } = new TaskPrincipal();
        public TaskSettings Settings { get; set; } = new TaskSettings();
    }

    public class RegistrationInfo
    {
        public string Author { get; set; }
        public string Description { get; set; }
    }

    public enum TaskRunLevel { LUA, Highest }

    public class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }
    }

    public class IdleSettings
    {
        public bool StopOnIdleEnd { get; set; } = true;
    }

    public class TaskSettings
    {
        public bool Enabled { get; set; } = true;
        public bool StartWhenAvailable { get; set; }
        public IdleSettings IdleSettings { get; set; } = new IdleSettings();
        public bool DisallowStartIfOnBatteries { get; set; } = true;
        public bool StopIfGoingOnBatteries { get; set; } = true;
        public bool RunOnlyIfNetworkAvailable { get; set; }
        public bool WakeToRun { get; set; }
    }

    public class TriggerCollection : List<Trigger> { }

    public class ActionCollection : List<Action> { }

    public abstract class Action { }

    public class ExecAction : Action
    {
        public ExecAction() { }

        public ExecAction(string path, string arguments = null, string workingDirectory = null)
        {
            Path = path;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        public string Path { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
    }

    [System.Flags]
    public enum DaysOfTheWeek : short
    {
        Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64, AllDays = 127
    }

    public abstract class Trigger
    {
        public System.DateTime StartBoundary { get; set; } = System.DateTime.Now;
        public bool Enabled { get; set; } = true;

        /// <summary>The first time at or after from that this trigger fires, if it does.</summary>
        internal virtual System.DateTime? NextAfter(System.DateTime from) => StartBoundary >= from ? StartBoundary : (System.DateTime?)null;

        /// <summary>Steps day by day from the start until a day matches, within a bound.</summary>
        internal System.DateTime? FirstDay(System.DateTime from, System.Func<System.DateTime, bool> fires)
        {
            for (var day = StartBoundary; day <= from.AddYears(5); day = day.AddDays(1))
            {
                if (day >= from && fires(day)) return day;
            }
            return null;
        }
    }

    public class TimeTrigger : Trigger { }

    public class DailyTrigger : Trigger
    {
        public short DaysInterval { get; set; } = 1;

        internal override System.DateTime? NextAfter(System.DateTime from) =>
            FirstDay(from, day => (day.Date - StartBoundary.Date).Days % DaysInterval == 0);
    }

    public class WeeklyTrigger : Trigger
    {
        public short WeeksInterval { get; set; } = 1;
        public DaysOfTheWeek DaysOfWeek { get; set; } = DaysOfTheWeek.Sunday;

        internal override System.DateTime? NextAfter(System.DateTime from) =>
            FirstDay(from, day => (day.Date - StartBoundary.Date).Days / 7 % WeeksInterval == 0 &&
                                  DaysOfWeek.HasFlag((DaysOfTheWeek)(1 << (int)day.DayOfWeek)));
    }

    public class MonthlyTrigger : Trigger
    {
        public int[] DaysOfMonth { get; set; } = new int[0];

        internal override System.DateTime? NextAfter(System.DateTime from) =>
            FirstDay(from, day => DaysOfMonth.Contains(day.Day));
    }

    /// <summary>Fires on an event; its time cannot be known ahead.</summary>
    public class EventTrigger : Trigger
    {
        public string Subscription { get; set; }

        internal override System.DateTime? NextAfter(System.DateTime from) => null;

        public void SetBasic(string log, string source, int? eventId)
        {
            var conditions = new List<string>();
            if (!string.IsNullOrEmpty(source)) conditions.Add($"Provider[@Name='{source}']");
            if (eventId.HasValue) conditions.Add($"EventID={eventId}");
            Subscription = $"<QueryList><Query Id=\"0\" Path=\"{log}\"><Select Path=\"{log}\">*[System[{string.Join(" and ", conditions)}]]</Select></Query></QueryList>";
        }
    }
}
