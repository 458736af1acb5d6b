/*
 * Writes entries to a Windows event log under a source, each message as one insertion string, so
 * that readers find them in the entry's properties in the order given.
 */
using System;
using System.Diagnostics;

namespace ToolFrameworkPackage
{
    public class EventLogger
    {
        readonly string logName;

        public EventLogger(string logName)
        {
            this.logName = logName;
        }

        public void Information(string source, long id, params string[] messages) => Write(source, id, EventLogEntryType.Information, messages);
        public void Warning(string source, long id, params string[] messages) => Write(source, id, EventLogEntryType.Warning, messages);
        public void Error(string source, long id, params string[] messages) => Write(source, id, EventLogEntryType.Error, messages);

        void Write(string source, long id, EventLogEntryType type, string[] messages)
        {
            try
            {
                if (!EventLog.SourceExists(source))
                {
                    EventLog.CreateEventSource(source, logName);
                }
                using (var log = new EventLog(logName) { Source = source })
                {
                    log.WriteEvent(new EventInstance(id, 0, type), messages);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written to, e.g. without the rights to create the source,
                // loses the entry rather than the caller's work.
            }
        }
    }
}
