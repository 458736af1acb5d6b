using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32.TaskScheduler;
using SureCheck.Models;

namespace SureCheck.Controllers
{
    /// <summary>
    /// Turns a scheduled task's actions and triggers back into the request's form.
    /// </summary>
    public partial class TasksController
    {
        /// <summary>The ids given to -runtests; none for the fast system tests.</summary>
        static IEnumerable<string> GetTestIds(ActionCollection actions)
        {
            const string runTests = "-runtests=";
            return actions.OfType<ExecAction>()
                .Select(a => (a.Arguments ?? "").Trim('"'))
                .Where(a => a.StartsWith(runTests))
                .SelectMany(a => a.Substring(runTests.Length).Split(','))
                .ToList();
        }

        static IEnumerable<TaskDailyTrigger> GetTaskDailyTriggers(TriggerCollection triggers)
        {
            return triggers.OfType<DailyTrigger>().Select(t => new TaskDailyTrigger
            {
                StartDay = GetDay(t.StartBoundary),
                StartTime = GetTime(t.StartBoundary),
                DaysInterval = t.DaysInterval
            }).ToList();
        }

        static IEnumerable<TaskWeeklyTrigger> GetTaskWeeklyTriggers(TriggerCollection triggers)
        {
            return triggers.OfType<WeeklyTrigger>().Select(t => new TaskWeeklyTrigger
            {
                StartDay = GetDay(t.StartBoundary),
                StartTime = GetTime(t.StartBoundary),
                WeeksInterval = t.WeeksInterval,
                DaysOfWeek = (short)t.DaysOfWeek
            }).ToList();
        }

        static IEnumerable<TaskMonthlyTrigger> GetTaskMonthlyTriggers(TriggerCollection triggers)
        {
            return triggers.OfType<MonthlyTrigger>().Select(t => new TaskMonthlyTrigger
            {
                StartDay = GetDay(t.StartBoundary),
                StartTime = GetTime(t.StartBoundary),
                DaysOfMonth = t.DaysOfMonth
            }).ToList();
        }

        static IEnumerable<TaskTrigger> GetTaskOneTimeTriggers(TriggerCollection triggers)
        {
            return triggers.OfType<TimeTrigger>().Select(t => new TaskTrigger
            {
                StartDay = GetDay(t.StartBoundary),
                StartTime = GetTime(t.StartBoundary)
            }).ToList();
        }
    }
}
