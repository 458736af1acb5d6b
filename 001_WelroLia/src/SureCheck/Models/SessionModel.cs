namespace SureCheck.Models
{
    using System;
    using System.Collections.Generic;
    using ToolFrameworkPackage;

    /// <summary>
    /// A session of tests as SessionsController creates it and SessionRunner runs it; a null
    /// Status means it is still queued.
    /// </summary>
    public class SessionModel
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public DateTime StartTime { get; set; }
        public string Url { get; set; }
        public IList<ToolStatus> Tests { get; set; }
        public Status Status { get; set; }
        public SessionData SessionData { get; set; }
    }
}
