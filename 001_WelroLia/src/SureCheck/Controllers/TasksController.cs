/*
 * Exposes a REST API under api/tasks to create, change, list, read and delete Windows Task
 * Scheduler tasks that rerun this program's own executable with test arguments. Each action first
 * checks HttpSecurity.Authorized and returns 401 when it fails. Put, Get and Delete refuse ids
 * that do not start with taskNamePrefix. Post and Put turn a TaskRequest into an ExecAction
 * through CreateStartSureCheckAction and into triggers through CreateTriggers and GetDateTime,
 * then pass both to TaskScheduler. CreateTaskResponse maps a stored task back to the response
 * model. Post also registers a companion Uninstall- task that disables the new task when event 203
 * for its path is logged, and Delete removes that companion first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json.Linq;
using SureCheck.Models;
using Task = Microsoft.Win32.TaskScheduler.Task;
using Action = Microsoft.Win32.TaskScheduler.Action;

namespace SureCheck.Controllers
{
    [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
    [Route("api/tasks")]
    public partial class TasksController : Controller
    {
        /// <summary>
        /// Base path for each response Url. It matches the class route, so a Url such as
        /// /api/tasks/{id} is served by Get.
        /// </summary>
        const string rootRoute = "/api/tasks";
        /// <summary>
        /// Each task this controller creates is named with this prefix followed by a GUID. Put,
        /// Get, Delete and CreateTaskResponse reject names without it.
        /// </summary>
        const string taskNamePrefix = "HPDIAGS-";

        [HttpPost]
        [Route("")]
        [ProducesResponseType(202, Type = typeof(TaskResponse))]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public IActionResult Post([FromBody]TaskRequest request)
        {
            if (!WelroLia.HttpSecurity.Authorized(HttpContext))
            {
                return Unauthorized();
            }

            if (request == null)
            {
                return BadRequest();
            }

            // A new GUID on each call keeps names unique, so posting the same request twice makes
            // two tasks.
            string taskName = taskNamePrefix + Guid.NewGuid().ToString();

            Action[] actions = new Action[] {CreateStartSureCheckAction(request.TestIds) };
            // CreateTriggers is lazy. Any() runs it only until the first valid trigger, and any
            // later enumeration runs it again from the start, reading the clock again for unset
            // dates and times.
            IEnumerable<Trigger> triggers = CreateTriggers(request);
            // An empty sequence means either no triggers were sent or every one had a StartDay or
            // StartTime that GetDateTime could not parse.
            if (!triggers.Any())
            {
                return BadRequest("Triggers missing or incorrect StartTime format. Correct StartTime format is hh:mm:ss");
            }
            Task scheduledTask = TaskScheduler.CreateTask(taskName, request.Description, actions, triggers, request.Enabled);
            // Passing false skips the event log read. Null comes back if the task is null or its
            // name lacks the prefix.
            TaskResponse response = CreateTaskResponse(scheduledTask, false);
            if (response == null)
            {
                return BadRequest($"Cannot create task {taskName}");
            }
            //create a task that disables this task once it has run (event 203)
            CreateHpDiagsUninstallTask(taskName, scheduledTask.Path);
            // Returns 202 with the task's Url as Location and the response as body.
            return Accepted(response.Url, response);
        }

        [HttpPut]
        [Route("{id}")]
        [ProducesResponseType(201, Type = typeof(TaskResponse))]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public IActionResult Put(string id, [FromBody]TaskRequest request)
        {
            if (!WelroLia.HttpSecurity.Authorized(HttpContext))
            {
                return Unauthorized();
            }

            if (request == null)
            {
                return BadRequest();
            }

            // Ids without the prefix are refused before any scheduler lookup, so this endpoint
            // only edits tasks named by this controller.
            if (!id.StartsWith(taskNamePrefix))
            {
                return BadRequest();
            }

            Task scheduledTask = TaskScheduler.GetTask(id);

            if (scheduledTask == null)
            {
                return NotFound($"Cannot find task {id}");
            }

            Action[] actions = new Action[] { CreateStartSureCheckAction(request.TestIds) };
            IEnumerable<Trigger> triggers = CreateTriggers(request);
            if (!triggers.Any())
            {
                return BadRequest("Triggers missing or incorrect StartTime format. Correct StartTime format is hh:mm:ss");
            }

            // Actions, triggers, description and enabled flag are replaced together. The
            // Uninstall- companion made by Post is not touched here.
            if (!TaskScheduler.ChangeTask(id, request.Description, actions, triggers, request.Enabled))
            {
                return BadRequest($"Cannot change task {id}");
            }
            // The task is read again so that the response reflects the stored definition after the
            // change, including its next run time.
            scheduledTask = TaskScheduler.GetTask(id);
            if (scheduledTask == null)
            {
                return BadRequest($"Cannot change task {id}");
            }
            TaskResponse response = CreateTaskResponse(scheduledTask, false);
            if (response == null)
            {
                return BadRequest($"Cannot change task {id}");
            }
            // Returns 201 with the task Url as Location.
            return Created(response.Url, response);
        }

        [HttpGet]
        [ProducesResponseType(200, Type = typeof(IEnumerable<TaskResponse>))]
        [Route("")]
        [ProducesResponseType(401)]
        public IActionResult GetTasks([FromQuery]string description, [FromQuery]bool getEventRecords = false)
        {
            if (!WelroLia.HttpSecurity.Authorized(HttpContext))
            {
                return Unauthorized();
            }

            // Responses are built lazily, only when the result is enumerated for output. With
            // getEventRecords set, each task also queries the event log.
            IEnumerable<TaskResponse> results = TaskScheduler.GetTasks(taskNamePrefix).Select(t => CreateTaskResponse(t, getEventRecords));
            if (!String.IsNullOrEmpty(description))
            {
                // This is an exact, case-sensitive match on description. An empty or missing query
                // keeps every task returned for the prefix.
                results = results.Where(t => t.Description == description);
            }

            return Ok(results);
        }

        [HttpGet]
        [Route("{id}")]
        [ProducesResponseType(200, Type = typeof(TaskResponse))]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public IActionResult Get(string id, [FromQuery] bool getEventRecords = false)
        {
            if (!WelroLia.HttpSecurity.Authorized(HttpContext))
            {
                return Unauthorized();
            }
            if (!id.StartsWith(taskNamePrefix))
            {
                return BadRequest();
            }
            Task scheduledTask = TaskScheduler.GetTask(id);
            if (scheduledTask == null)
            {
                return NotFound();
            }
            // CreateTaskResponse still returns null for a name without the prefix, and that case
            // is also reported as 404.
            TaskResponse response = CreateTaskResponse(scheduledTask, getEventRecords);
            if (response == null)
            {
                return NotFound();
            }
            return Ok(response);
        }

        [HttpDelete]
        [Route("{id}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public IActionResult Delete(string id)
        {
            if (!WelroLia.HttpSecurity.Authorized(HttpContext))
            {
                return Unauthorized();
            }
            if (!id.StartsWith(taskNamePrefix))
            {
                return BadRequest();
            }
            // The result is ignored, so a missing companion does not stop the main task from being
            // deleted.
            TaskScheduler.DeleteTask("Uninstall-" + id); // Delete uninstalling task if presents 
            // DeleteTask returning false is reported as 404.
            if (TaskScheduler.DeleteTask(id))
            {
                return NoContent();
            }
            return NotFound();
        }

        private Action CreateStartSureCheckAction(IEnumerable<string> testIds)
        {
            // The scheduled action reruns this same executable, with its own folder as working
            // directory.
            string processFullPath = Assembly.GetEntryAssembly().Location;
            // With no test ids the task runs with -fastsystemtests. Otherwise the ids are joined
            // with commas, so ids a and b give -runtests=a,b, which needs no quoting.
            string arguments = "-fastsystemtests";
            if (testIds.Any())
            {
                arguments = QuoteArgument($"-runtests={String.Join(",", testIds)}");
            }
            string workingDir = System.IO.Path.GetDirectoryName(processFullPath);
            return new ExecAction(processFullPath, arguments,workingDir);
        }

        /// <summary>
        /// Quotes one argument by the Windows command-line rules, where backslashes are literal
        /// unless they come before a double quote. A non-empty argument with no whitespace or quote
        /// comes back unchanged, and an empty string becomes two quote characters.
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return argument;
            }
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            // Backslashes are counted rather than copied, since how many to emit depends on the
            // character that follows them.
            foreach (char c in argument)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, the run of backslashes is doubled plus one so the quote is
                // escaped. Otherwise the run is copied as is. For example, a\"b: the single
                // backslash becomes three, giving "a\\\"b".
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so they do not escape the closing quote. For
            // example, my dir\ becomes "my dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Builds a second task named Uninstall- plus the task name. Its event trigger fires when
        /// the TaskScheduler Operational log records event 203 with the watched task's path as
        /// event data, and its action runs schtasks to disable that task.
        /// </summary>
        private Task CreateHpDiagsUninstallTask(string taskName, string path)
        {
            EventTrigger eventTrigger = new EventTrigger()
            {
                Subscription = $@"<QueryList>
    <Query Id=""0"" Path=""Microsoft-Windows-TaskScheduler/Operational"">
        <Select Path=""Microsoft-Windows-TaskScheduler/Operational"">*[System[Provider[@Name='Microsoft-Windows-TaskScheduler'] and EventID=203]] and *[EventData[Data='{path}']]</Select>
    </Query>
</QueryList>",
                Enabled = true
            };
            ExecAction execAction = new ExecAction()
            {
                Path = @"c:\windows\system32\schtasks.exe",
                Arguments = $"/Change /Disable /tn \"{path}\"" //disabling existing task (uninstalling)
            };

            // The companion is created enabled whatever the main task's Enabled flag is.
            return TaskScheduler.CreateTask("Uninstall-" + taskName, $"Disable task {taskName} after uninstallation", new Action[] { execAction }, new Trigger[] { eventTrigger }, true);
        }

        /// <summary>
        /// Yields triggers in a fixed order: daily, weekly, monthly, one-time, then event. Any
        /// entry whose start cannot be parsed is dropped silently instead of failing the request.
        /// </summary>
        private static IEnumerable<Trigger> CreateTriggers(TaskRequest request)
        {
            foreach (TaskDailyTrigger trigger in request.DailyTriggers)
            {
                DateTime? dateTime = GetDateTime(trigger);
                if (dateTime != null)
                {
                    yield return new DailyTrigger()
                    {
                        StartBoundary = (DateTime)dateTime,
                        DaysInterval = trigger.DaysInterval
                    };
                }
            }

            foreach (TaskWeeklyTrigger trigger in request.WeeklyTriggers)
            {
                DateTime? dateTime = GetDateTime(trigger);
                if (dateTime != null)
                {
                    // The request's DaysOfWeek integer is cast straight to the DaysOfTheWeek flags
                    // enum with no range check.
                    yield return new WeeklyTrigger()
                    {
                        StartBoundary = (DateTime)dateTime,
                        WeeksInterval = trigger.WeeksInterval,
                        DaysOfWeek = (DaysOfTheWeek)trigger.DaysOfWeek,
                    };
                }
            }

            foreach (TaskMonthlyTrigger trigger in request.MonthlyTriggers)
            {
                DateTime? dateTime = GetDateTime(trigger);
                if (dateTime != null)
                {
                    yield return new MonthlyTrigger()
                    {
                        DaysOfMonth = trigger.DaysOfMonth,
                        StartBoundary = (DateTime)dateTime
                    };
                }
            }

            foreach (TaskTrigger trigger in request.OneTimeTriggers)
            {
                DateTime? dateTime = GetDateTime(trigger);
                if (dateTime != null)
                {
                    yield return new TimeTrigger()
                    {
                        StartBoundary = (DateTime)dateTime
                    };
                }
            }

            foreach (TaskEventTrigger trigger in request.EventTriggers)
            {
                DateTime? dateTime = GetDateTime(trigger);
                if (dateTime != null)
                {
                    EventTrigger t = new EventTrigger()
                    {
                        StartBoundary = (DateTime)dateTime
                    };
                    // SetBasic sets the trigger's query to the given log, source and event id.
                    t.SetBasic(trigger.Log, trigger.Source, trigger.EventId);
                    yield return t;
                }
            }
        }

        /// <summary>
        /// Builds a start time from StartDay as year-month-day and StartTime as hour:minute:second,
        /// each split and parsed by position, with a missing part taken from DateTime.Now. Any
        /// failure, such as a non-number, too few parts or an impossible date, is caught and gives
        /// null. For example, an empty StartDay with StartTime "07:30:00" gives today at 07:30:00,
        /// while "7:30" throws on time[2] and yields null.
        /// </summary>
        private static DateTime? GetDateTime(TaskTrigger tt)
        {
            try
            {
                DateTime now = DateTime.Now;
                int Year = 0, Month = 0, Day = 0, Hour = 0, Minute = 0, Second = 0;

                if (string.IsNullOrEmpty(tt.StartDay))
                {
                    Year = now.Year;
                    Month = now.Month;
                    Day = now.Day;
                }
                else
                {
                    string[] day = tt.StartDay.Split(new char[] { '-' });
                    Year = int.Parse(day[0]);
                    Month = int.Parse(day[1]);
                    Day = int.Parse(day[2]);
                }
                if (string.IsNullOrEmpty(tt.StartTime))
                {
                    Hour = now.Hour;
                    Minute = now.Minute;
                    Second = now.Second;
                }
                else
                {
                    string[] time = tt.StartTime.Split(new char[] { ':' });
                    Hour = int.Parse(time[0]);
                    Minute = int.Parse(time[1]);
                    Second = int.Parse(time[2]);
                }
                // Parts past the third are ignored, and the result has DateTimeKind.Unspecified.
                return new DateTime(Year, Month, Day, Hour, Minute, Second);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Maps a scheduler task back to the API model. It returns null for a null task or a name
        /// without the prefix, and callers turn that into an error response.
        /// </summary>
        private static TaskResponse CreateTaskResponse(Task scheduledTask, bool getEventRecords)
        {
            if (scheduledTask == null)
            {
                return null;
            }
            if (!scheduledTask.Name.StartsWith(taskNamePrefix))
            {
                return null;
            }
            string jobId = scheduledTask.Name;
            TaskResponse response = new TaskResponse
            {
                Description = scheduledTask.Definition.RegistrationInfo.Description,
                Id = jobId,
                Url = $"{rootRoute}/{jobId}",
                NextRunTime = $"{GetDay(scheduledTask.NextRunTime)}T{GetTime(scheduledTask.NextRunTime)}",
                Enabled = scheduledTask.Definition.Settings.Enabled,
                TestIds = GetTestIds(scheduledTask.Definition.Actions),
                DailyTriggers = GetTaskDailyTriggers(scheduledTask.Definition.Triggers),
                WeeklyTriggers = GetTaskWeeklyTriggers(scheduledTask.Definition.Triggers),
                MonthlyTriggers = GetTaskMonthlyTriggers(scheduledTask.Definition.Triggers),
                OneTimeTriggers = GetTaskOneTimeTriggers(scheduledTask.Definition.Triggers),
                EventTriggers = GetTaskEventTriggers(scheduledTask.Definition.Triggers),
            };
            if (getEventRecords)
            {
                // The log is searched by the task's full Path, not by its Name.
                response.EventRecords = GetEventRecords(scheduledTask.Path);
            }
            return response;
        }

        static string GetDay(DateTime dateTime)
        {
            return $"{dateTime.Year.ToString("0000")}-{dateTime.Month.ToString("00")}-{dateTime.Day.ToString("00")}";
        }

        static string GetTime(DateTime dateTime)
        {
            // TimeSpan's default format gives hh:mm:ss and adds a seven-digit fraction only when
            // the time has sub-second parts.
            return dateTime.TimeOfDay.ToString();
        }

        /// <summary>
        /// Only StartDay and StartTime are filled, both from each EventTrigger's start boundary.
        /// </summary>
        static IEnumerable<TaskEventTrigger> GetTaskEventTriggers(TriggerCollection triggers)
        {
            foreach (var t in triggers.Where(trigger => trigger is EventTrigger).Select(t => t as EventTrigger))
            {
                yield return new TaskEventTrigger()
                {
                    StartDay = GetDay(t.StartBoundary),
                    StartTime = GetTime(t.StartBoundary)
                };
            }
        }

        /// <summary>
        /// Lazily reads every operational-log event whose data matches the task path; the reader
        /// stays open until enumeration ends and is disposed then.
        /// </summary>
        static IEnumerable<EventRecord> GetEventRecords(string taskName)
        {
            string query = $"*[EventData[Data='{taskName}']]";
            EventLogQuery eventsQuery = new EventLogQuery("Microsoft-Windows-TaskScheduler/Operational", PathType.LogName, query);
            using (EventLogReader logReader = new EventLogReader(eventsQuery))
            {
                // ReadEvent returns null once no more matching records remain, which ends the
                // loop.
                EventRecord record = logReader.ReadEvent();
                while (record != null)
                {
                    yield return record;
                    record = logReader.ReadEvent();
                }
            }
        }
    }
}
