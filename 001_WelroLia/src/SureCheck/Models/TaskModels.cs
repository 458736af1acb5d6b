namespace SureCheck.Models
{
    using System.Collections.Generic;
    using System.Diagnostics.Eventing.Reader;

    /// <summary>
    /// A scheduled run of tests as the page posts it to api/tasks; no test ids means the fast
    /// system tests. Dates are yyyy-MM-dd and times hh:mm:ss; an empty one means now.
    /// </summary>
    public class TaskRequest
    {
        public string Description { get; set; }
        public IEnumerable<string> TestIds { get; set; } = new List<string>();
        public bool Enabled { get; set; } = true;
        public IEnumerable<TaskDailyTrigger> DailyTriggers { get; set; } = new List<TaskDailyTrigger>();
        public IEnumerable<TaskWeeklyTrigger> WeeklyTriggers { get; set; } = new List<TaskWeeklyTrigger>();
        public IEnumerable<TaskMonthlyTrigger> MonthlyTriggers { get; set; } = new List<TaskMonthlyTrigger>();
        public IEnumerable<TaskTrigger> OneTimeTriggers { get; set; } = new List<TaskTrigger>();
        public IEnumerable<TaskEventTrigger> EventTriggers { get; set; } = new List<TaskEventTrigger>();
    }

    public class TaskResponse : TaskRequest
    {
        public string Id { get; set; }
        public string Url { get; set; }
        public string NextRunTime { get; set; }
        public IEnumerable<EventRecord> EventRecords { get; set; }
    }

    public class TaskTrigger
    {
        public string StartDay { get; set; }
        public string StartTime { get; set; }
    }

    public class TaskDailyTrigger : TaskTrigger
    {
        public short DaysInterval { get; set; } = 1;
    }

    public class TaskWeeklyTrigger : TaskTrigger
    {
        public short WeeksInterval { get; set; } = 1;
        /// <summary>Sunday 1, Monday 2, Tuesday 4 … Saturday 64, added together.</summary>
        public short DaysOfWeek { get; set; }
    }

    public class TaskMonthlyTrigger : TaskTrigger
    {
        public int[] DaysOfMonth { get; set; } = new int[0];
    }

    public class TaskEventTrigger : TaskTrigger
    {
        public string Log { get; set; }
        public string Source { get; set; }
        public int? EventId { get; set; }
    }
}
