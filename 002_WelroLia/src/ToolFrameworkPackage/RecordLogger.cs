/*
 * Stores history records as JSON events in a custom event log and reads them back. RaiseEvent
 * writes each record as event 406 under the record source; when a record is too large, its full
 * JSON goes to a file and the event is stored without metadata. GetRecordLogEvents queries event
 * 406 back into records, oldest first. The constructor sets the log's size and overflow policy,
 * and WriteLog lets the class act as one of the history's log writers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using Microsoft.Win32;

namespace ToolFrameworkPackage
{
    public class RecordLogger : ILogWriter
    {
        private static String recordLogname = "IXVEVO Diagnostics";
        /// <summary>
        /// GetRecordLogEvents filters on this provider name, so events under the notification
        /// source are never read back as records.
        /// </summary>
        private static String recordSource = "Record";
        private static String recordNotificationSource = "Notification";

        private IPlatform platform;
        private ISystemInfo systemInfo;
        private ICeementSystem ceementSystem;
        private string cso;

        public RecordLogger(IPlatform platform, ISystemInfo systemInfo, ICeementSystem ceementSystem, string cso)
        {
            this.platform = platform;
            this.systemInfo = systemInfo;
            this.ceementSystem = ceementSystem;
            this.cso = cso;

            // 4194304 bytes is 4 MiB; both settings are skipped while the log does not exist.
            SetCustomLogMaxSize(recordLogname, 4194304);
            // A full log overwrites old events as needed; the policy is changed only when it
            // differs from the current one.
            SetOverflowAction(recordLogname, OverflowAction.OverwriteAsNeeded, 100);
        }

        public void WriteLog(IEnumerable<HistoryRecord> records)
        {
            foreach (HistoryRecord record in records)
            {
                RaiseEvent(platform, record, cso);
            }
        }

        public static IEnumerable<HistoryRecord2> GetRecordLogEvents()
        {
            List<HistoryRecord2> results = new List<HistoryRecord2>();

            foreach (var result in GetEventRecords($"*[System/Provider[@Name='{recordSource}']][System/EventID=406]"))
            {
                HistoryRecord2 value = GetHistoryRecord(result);

                if (value != null)
                {
                    results.Add(value);
                }
            }

            // The reader returns events newest first, so reversing gives oldest-first order;
            // events that failed to parse were already left out.
            results.Reverse();
            return results;
        }

        public static void RaiseEvent(IPlatform platform, HistoryRecord record, string cso)
        {
            try
            {
                string msg = AsJson(record);
                EventLogger eventLogger = new EventLogger(recordLogname);

                // When the JSON reaches 32000 characters, the full text is saved to a file and the
                // event gets JSON without MetaData. For example, a 40000-character record is
                // written whole to the Records folder and the event carries the shorter text.
                if (msg.Length >= 32000)
                {
                    SaveHistoryRecord(platform, record, msg, cso);
                    JObject metaData = record.MetaData;
                    record.MetaData = null;
                    msg = AsJson(record);
                    // Restoring the metadata leaves the caller's object as it was.
                    record.MetaData = metaData;
                    eventLogger.Information(recordNotificationSource, 408, $"Removed metadata for event {record.Id.ToString()} while storing history record");
                }

                eventLogger.Information(recordSource, 406, msg);
            }
            catch (Exception e)
            {
                // Any failure here, including the file write, is logged as error 408 and no record
                // event is written.
                EventLogger eventLogger = new EventLogger(recordLogname);
                eventLogger.Error(recordNotificationSource, 408, $"Failed to store history record. Exception: {e.Message}");
            }
        }

        private static void SaveHistoryRecord(IPlatform platform, HistoryRecord record, string msg, string cso)
        {
            string recordsPath = GetRecordsPath(platform, cso);

            if(Directory.Exists(recordsPath) == false)
            {
                Directory.CreateDirectory(recordsPath);
            }

            // Colons are not allowed in file names, so a start time containing 10:15:30 becomes
            // 10-15-30. The tool id and .json follow it.
            File.WriteAllText(Path.Combine(recordsPath, $"{record.FormattedStartTime.Replace(":", "-")}.{record.Id}.json"), msg);
        }

        public static string GetRecordsPath(IPlatform platform, string cso)
        {
            // The path is AppDataPath, then the serial-number folder, then the BIOS version, then
            // Records.
            return Path.Combine(Path.Combine(platform.AppDataPath, GetSerialNumberFolder(cso), SystemInfo.Instance.BiosVersion), "Records");
        }

        private static string GetSerialNumberFolder(string csoNumber)
        {
            // An empty cso gives the bare serial number; a cso of 7 gives the serial number
            // followed by _7.
            string modifier = string.IsNullOrEmpty(csoNumber) ? "" : "_" + csoNumber;
            return SystemInfo.Instance.SerialNumber + modifier;
        }

        #region Private Methods
        private RecordLogger()
        {
        }

        private static IEnumerable<EventRecord> GetEventRecords(string query)
        {
            EventLogQuery eventsQuery = new EventLogQuery(recordLogname, PathType.LogName, query);
            eventsQuery.ReverseDirection = true;
            // Lazy iterator: the reader is disposed when enumeration finishes or when the caller
            // stops early.
            using (EventLogReader eventLogReader = new EventLogReader(eventsQuery))
            {
                EventRecord eventdetail = eventLogReader.ReadEvent();

                while (eventdetail != null)
                {
                    yield return eventdetail;
                    eventdetail = eventLogReader.ReadEvent();
                }
            }
        }

        private static HistoryRecord2 GetHistoryRecord(EventRecord eventRecord)
        {
            if (eventRecord == null)
            {
                return null;
            }

            try
            {
                // The record JSON is the event's first data property. Events without one, or whose
                // JSON fails to parse (logged as error 407), give null.
                if (eventRecord.Properties.Count < 1)
                {
                    return null;
                }

                return FromJson<HistoryRecord2>(eventRecord.Properties[0].Value as string);
            }
            catch (Exception e)
            {
                EventLogger eventLogger = new EventLogger(recordLogname);
                eventLogger.Error(recordNotificationSource, 407, e.Message);
                return null;
            }
        }

        // EventLogConfiguration requires admin privilege
        private static void SetCustomLogMaxSize(string logName, int maxSize)
        {
            if (!EventLog.Exists(logName))
            {
                return;
            }

            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog\" + logName, true);
            if (key != null)
            {
                key.SetValue("MaxSize", maxSize);
                key.Close();
            }
        }

        private static void SetOverflowAction(string logName, OverflowAction flowAction, int retentionDays)
        {
            if (!EventLog.Exists(logName))
            {
                return;
            }

            using (EventLog eventLog = new EventLog(logName))
            {
                if (flowAction != eventLog.OverflowAction)
                {
                    eventLog.ModifyOverflowPolicy(flowAction, retentionDays);
                }
            }
        }

        static String AsJson(object o)
        {
            return JsonConvert.SerializeObject(o);
        }

        static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
        #endregion
    }
}
