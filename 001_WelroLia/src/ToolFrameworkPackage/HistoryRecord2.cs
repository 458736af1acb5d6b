/*
 * Extends the history record with a PassID and a plain-text log rendering, and adds a display
 * variant that can blank FailureId. HistoryRecord2 copies a base record field by field and sets
 * PassID to empty. DisplayedHistoryRecord2 copies a HistoryRecord2 including its PassID, turns a
 * null ErrorCode into an empty one and clears FailureId when the error code contains "fff". ToLog
 * renders the record as one "name = value" line per non-empty field.
 */
using System;
using System.Text;

#pragma warning disable 1591      

namespace ToolFrameworkPackage
{
    /// <summary>
    /// Data class for use by other applications to create and query test log items.
    /// </summary>
    public class HistoryRecord2 : HistoryRecord
    {
        public string PassID { get; set; }
        public HistoryRecord2()
        {
        }
        /// <summary>
        /// Properties not assigned here keep their default values on the new record.
        /// </summary>
        public HistoryRecord2(HistoryRecord o)
        {
            this.PassID = String.Empty;
            this.ApplicationStartTime = o.ApplicationStartTime;
            this.ErrorCode = o.ErrorCode;
            this.ExecutableVersion = o.ExecutableVersion;
            this.FailureId = o.FailureId;
            this.Id = o.Id;
            this.Instance = o.Instance;
            this.LogData = o.LogData;
            this.MetaData = o.MetaData;
            this.MetaDataType = o.MetaDataType;
            this.Result = o.Result;
            this.SessionData = o.SessionData;
            this.StartTime = o.StartTime;
            this.StopTime = o.StopTime;
            this.ToolName = o.ToolName;
            this.ToolVersion = o.ToolVersion;
        }

        public string ToLog()
        {
            var sb = new StringBuilder();
            sb.Append(LogField("TestVersion", this.ToolVersion));
            sb.Append(LogField("TestId", this.Id.ToString()));
            sb.Append(LogField("Instance", this.Instance));
            // StartTime uses the sortable "s" format: date, a 'T', then the time to the second,
            // with no offset.
            sb.Append(LogField("StartTime", this.StartTime.ToString("s")));
            sb.Append(LogField("ExecutionDuration", this.ElapsedTime.ToString(@"hh\:mm\:ss")));
            sb.Append(LogField("Result", this.Result.ToString()));
            sb.Append(LogField("ErrorCode", this.ErrorCode));
            sb.Append(LogField("PassID", this.PassID));
            sb.Append(LogField("FailureId", this.FailureId));
            return sb.ToString();
        }

        private static string LogField(string name, string value)
        {
            // A null or empty value drops the whole line, so ToLog leaves out missing fields
            // instead of printing "Name = ". Each kept line ends in "\n".
            if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(value)) { return string.Empty; }
            return string.Format("{0} = {1}\n", name, value);
        }
    }

    public class DisplayedHistoryRecord2 : HistoryRecord2
    {
        public DisplayedHistoryRecord2()
        {

        }

        public DisplayedHistoryRecord2(HistoryRecord2 record)
        {
            this.PassID = record.PassID;

            this.ApplicationStartTime = record.ApplicationStartTime;
            this.Id = record.Id;
            this.Instance = record.Instance;
            this.LogData = record.LogData;
            this.MetaData = record.MetaData;
            this.MetaDataType = record.MetaDataType;
            this.Result = record.Result;
            this.StartTime = record.StartTime;
            this.SessionData = record.SessionData;
            this.StopTime = record.StopTime;
            this.ToolName = record.ToolName;
            this.ToolVersion = record.ToolVersion;
            this.ExecutableVersion = record.ExecutableVersion;
            // ErrorCode becomes empty rather than null, so the lower-casing below cannot throw.
            this.ErrorCode = record.ErrorCode ?? "";

            // The match ignores case, so "0xFFF1" and "abcfff" both clear FailureId. Any other
            // code copies FailureId as it is.
            if (this.ErrorCode.ToLowerInvariant().Contains("fff"))
            {
                this.FailureId = "";
            }
            else
            {
                this.FailureId = record.FailureId;
            }
        }
    }
}
