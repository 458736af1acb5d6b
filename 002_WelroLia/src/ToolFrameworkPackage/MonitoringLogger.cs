/*
 * A log writer that passes each new history record, in order, to MonitoringProcessor.ProcessRecord
 * when History2 hands it a batch.
 */
using WelroLia;
using System.Collections.Generic;

namespace ToolFrameworkPackage
{
    public class MonitoringLogger : ILogWriter
    {
        public MonitoringLogger()
        {
        }

        public void WriteLog(IEnumerable<HistoryRecord> records)
        {
            foreach(var record in records)
            {
                MonitoringProcessor.ProcessRecord(record);
            }
        }
    }
}
