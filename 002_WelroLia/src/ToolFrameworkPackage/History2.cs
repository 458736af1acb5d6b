/*
 * Keeps the list of test-history records in memory and fills it from three places. On construction
 * it reads records back from the event log, then migrates any legacy JSON history by appending
 * those records, re-raising them as events and deleting the legacy files. LogReading turns new
 * test results into records, appends them, hands them to each configured log writer and starts a
 * background HTML report through Flush. Callers read the list through Records, which refreshes
 * tool names first, or through the session and time-range filters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WelroLia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Interfaces;

namespace ToolFrameworkPackage
{
    public class History2 : IHistory
    {
        /// <summary>
        /// Errors from this class go to this event log under the notification source: id 410 for
        /// writer and report failures, 411 for legacy-history read failures and 412 for name-lookup
        /// warnings.
        /// </summary>
        private static String recordLogname = "IXVEVO Diagnostics";
        private static String recordNotificationSource = "Notification";

        private IPlatform Platform;
        private ISystemInfo systemInfo;
        private IToolFramework Framework;
        private string Cso;

        /// <summary>
        /// Records is marked JsonIgnore, so this list is the one member written when the object is
        /// serialized to JSON.
        /// </summary>
        [JsonProperty]
        private List<HistoryRecord2> records = new List<HistoryRecord2>();

        /// <summary>
        /// Receives each batch of new records in LogReading; when no writers are passed it is an
        /// empty list, so that loop runs zero times.
        /// </summary>
        private List<ILogWriter> Writers;

        [JsonIgnore]
        public IEnumerable<HistoryRecord> Records
        {
            get
            {
                // Tool names are overwritten in place on every read, so stored records take the
                // names of the tools currently loaded.
                TranslateToolNames(records);
                // Newest first; the sort is deferred and runs again on each enumeration.
                return records.OrderByDescending(r => r.StartTime);
            }
        }

        /// <summary>
        /// New format for history
        /// </summary>
        /// <param name="platform"></param>
        /// <param name="framework"></param>
        public History2(IPlatform platform, ISystemInfo systemInfo, IToolFramework framework, String cso,
            List<ILogWriter> writers = null)
        {
            Cso = cso;
            Platform = platform;
            this.systemInfo = systemInfo;
            Framework = framework;
            Writers = writers ?? new List<ILogWriter>();

            // Get history from the event logs.
            IEnumerable<HistoryRecord2> logRecords = RecordLogger.GetRecordLogEvents();
            // Event-log records are added first, so migrated legacy records follow them in the
            // list.
            records.AddRange(logRecords);

            // Get any old history records and then raise event logs for each.
            History oldHistory = GetOldHistory();
            if (oldHistory != null)
            {
                records.AddRange(oldHistory.Records.Select(o => new HistoryRecord2(o)));
                // Re-raising the legacy records as events lets GetRecordLogEvents return them on
                // the next start, after GetOldHistory has already deleted the legacy files.
                RaiseRecordEvents(oldHistory.Records);
            }
        }

        public static History2 Create(IPlatform platform, ISystemInfo systemInfo, IToolFramework framework,
                                          List<ILogWriter> writers = null)
        {
            // An empty cso means log paths and the records folder carry no suffix.
            return new History2(platform, systemInfo, framework, string.Empty, writers);
        }

        public Task Flush()
        {
            // Runs on the thread pool and catches every exception, logging it as error 410, so
            // this body never faults the returned task.
            return Task.Run(() => 
            {
                try
                {
                    HTMLLogger logger = new HTMLLogger(
                        Framework.Platform,
                        SystemInfo.Instance,
                        SystemInfo.Instance,
                        Framework.ToolLoader.ToolContextDictionary.Values.Select(s => s.Tool));

                    // The report covers Framework.History.Records and is passed to the platform
                    // together with Cso and the .html extension.
                    Platform.WriteLogFile(logger.GetLogAsStandalone(Framework.History.Records), Cso, ".html");
                }
                catch (Exception e)
                {
                    EventLogger recordEventLogger = new EventLogger(recordLogname);
                    recordEventLogger.Error(recordNotificationSource, 410, e.Message);
                }
            });
        }

        /// <summary>
        /// Returns records whose session id and launch point both match the context; a null context
        /// gives an empty list.
        /// </summary>
        public IEnumerable<HistoryRecord> GetRecords(ISessionContext sessionContext)
        {
            List<HistoryRecord> records = new List<HistoryRecord>();

            try
            {
                if (sessionContext == null)
                {
                    return records;
                }

                // A SessionId that is not a GUID throws here and the empty list is returned; a
                // record whose id fails to parse is passed over.
                Guid id = new Guid(sessionContext.SessionId);

                foreach (HistoryRecord2 record in this.records)
                {
                    if (record.SessionData != null)
                    {
                        // Comparing parsed Guids makes ids that differ only in letter case still
                        // match.
                        if (Guid.TryParse(record.SessionData.SessionId, out Guid recordId) && (recordId == id) && (record.SessionData.LaunchPoint == sessionContext.LaunchPoint))
                        {
                            records.Add(record);
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Ignore
            }

            return records;
        }

        /// <summary>
        /// Get all HistoryRecords between the parameter dates.
        /// </summary>
        /// <param name="start">start date (inclusive)</param>
        /// <param name="end">end date (inclusive)</param>
        /// <returns>history records</returns>
        public IEnumerable<HistoryRecord> GetRecords(DateTime start, DateTime end)
        {
            // Both bounds are inclusive but test different fields: a record running from 10:00 to
            // 10:05 is returned for start 10:00 and end 10:05, but not for end 10:04. The query is
            // deferred and reads the live list.
            return records.Where(r => r.StartTime >= start && r.StopTime <= end);
        }

        public void LogReading(IEnumerable<ITestResult> results, ISessionContext session = null)
        {
            // CreateNewRecords has already appended the records to the history before any writer
            // sees them.
            IEnumerable<HistoryRecord2> newRecords = CreateNewRecords(results, session);

            foreach (ILogWriter logWriter in Writers)
            {
                try
                {
                    // A failing writer is logged as error 410 and the remaining writers still run.
                    logWriter.WriteLog(newRecords);
                }
                catch (Exception e)
                {
                    EventLogger recordEventLogger = new EventLogger(recordLogname);
                    recordEventLogger.Error(recordNotificationSource, 410, e.Message);
                }
            }

            // Not awaited: LogReading returns while the HTML report may still be in progress.
            Flush();
        }

        public bool? GetLastResult(Guid id)
        {
            // Takes the newest record for the tool id and gives false only when that record failed
            // to execute. With no record, ?. yields null, which is not equal to ExecutionFailed,
            // so the result is true.
            return records.Where(r => r.Id == id).OrderByDescending(g => g.StartTime).FirstOrDefault()?.Result != State.ExecutionFailed;
        }

        #region Private methods
        private History2()
        {
        }

        /// <summary>
        /// Loads the legacy JSON history, falling back to the .json.bk copy when reading the main
        /// file throws. It then deletes the legacy JSON, CSV and log files whether or not loading
        /// succeeded.
        /// </summary>
        private History GetOldHistory()
        {
            History history = null;

            try
            {
                string filename = Platform.GetFullLogPath(Cso, ".json");

                if (File.Exists(filename))
                {
                    history = FromJson<History>(File.ReadAllText(filename));
                }
            }
            catch (Exception e)
            {
                EventLogger recordEventLogger = new EventLogger(recordLogname);
                recordEventLogger.Error(recordNotificationSource, 411, e.Message);

                try
                {
                    string backupfile = Platform.GetFullLogPath(Cso, ".json.bk");

                    if (File.Exists(backupfile))
                    {
                        history = FromJson<History>(File.ReadAllText(backupfile));
                    }
                }
                catch (Exception ex)
                {
                    recordEventLogger.Error(recordNotificationSource, 411, ex.Message);
                }
            }

            // Remove the original logs.
            string fileToDelete = Platform.GetFullLogPath(Cso, ".json");

            // Deletion also happens when both copies failed to load; null is then returned and
            // nothing is migrated.
            if (File.Exists(fileToDelete))
            {
                File.Delete(fileToDelete);
            }

            fileToDelete = Platform.GetFullLogPath(Cso, ".json.bk");

            if (File.Exists(fileToDelete))
            {
                File.Delete(fileToDelete);
            }

            fileToDelete = Platform.GetFullLogPath(Cso, ".csv");

            if (File.Exists(fileToDelete))
            {
                File.Delete(fileToDelete);
            }

            fileToDelete = Platform.GetFullLogPath(Cso, ".csv.md5");

            if (File.Exists(fileToDelete))
            {
                File.Delete(fileToDelete);
            }

            fileToDelete = Platform.GetFullLogPath(Cso, "CeeHistory.log");

            if (File.Exists(fileToDelete))
            {
                File.Delete(fileToDelete);
            }

            fileToDelete = Platform.GetFullLogPath(Cso, "CeeHistory.log.md5");

            if (File.Exists(fileToDelete))
            {
                File.Delete(fileToDelete);
            }
            
            return history;
        }

        /// <summary>
        /// Finds each record's tool by Id among the loaded tool contexts and takes that tool's
        /// ToolName. Records with no loaded tool, or whose tool has a null name, keep their stored
        /// name.
        /// </summary>
        private void TranslateToolNames(IEnumerable<HistoryRecord> historyRecords)
        {
            if (historyRecords == null)
            {
                return;
            }

            Dictionary<Guid, IToolContext>.ValueCollection contexts = Framework?.ToolLoader?.ToolContextDictionary?.Values;

            if (contexts == null)
            {
                return;
            }

            foreach (HistoryRecord r in historyRecords)
            {
                try
                {
                    ITool tool = contexts.Select(s => s.Tool).Where(t => t.Id == r.Id).FirstOrDefault();
                    r.ToolName = tool?.ToolName ?? r.ToolName;
                }
                catch (Exception e)
                {
                    // A failed lookup is logged as warning 412 and the loop goes on to the next
                    // record.
                    EventLogger recordEventLogger = new EventLogger(recordLogname);
                    recordEventLogger.Warning(recordNotificationSource, 412, e.Message);
                }
            }
        }

        private void RaiseRecordEvents(IEnumerable<HistoryRecord> historyRecords)
        {
            if (historyRecords == null)
            {
                return;
            }

            foreach (HistoryRecord r in historyRecords)
            {
                RecordLogger.RaiseEvent(Platform, r, Cso);
            }
        }

        private IEnumerable<HistoryRecord2> CreateNewRecords(IEnumerable<ITestResult> results, ISessionContext session = null)
        {
            IEnumerable<HistoryRecord2> newRecords = results.Select(res => CreateNewRecord(res, session)).ToList();
            records.AddRange(newRecords);
            return newRecords;
        }

        /// <summary>
        /// Copies the result's fields and adds the application start time and version from system
        /// info. A PassID is computed only for passed results; every other state gets an empty
        /// string.
        /// </summary>
        private HistoryRecord2 CreateNewRecord(ITestResult result, ISessionContext session = null)
        {
            HistoryRecord2 record = new HistoryRecord2
            {
                ToolName = result.ToolName,
                Id = result.Id,
                ToolVersion = result.ToolVersion,
                StartTime = result.StartTime,
                StopTime = result.EndTime,
                Result = result.ExecutionState,
                LogData = result.LogData,
                Instance = result.Instance,
                ApplicationStartTime = systemInfo.ApplicationStartTime,
                ExecutableVersion = systemInfo.ApplicationVersion.ToString(),
                SessionData = session,
                PassID = result.ExecutionState == State.ExecutionPassed ?
                            PassID.CalculatePassID(result.Id, PassID.AppType.OfficialWindows, systemInfo.ApplicationVersion.ToString()) :
                            String.Empty
            };

            AddMetaDataToHistoryRecord(record, result);
            return record;
        }

        /// <summary>
        /// Stores the metadata as a JObject together with its runtime type. For failed results it
        /// also derives a failure id and error code from the tool error.
        /// </summary>
        private void AddMetaDataToHistoryRecord(HistoryRecord record, ITestResult result)
        {
            if (result.MetaData == null)
            {
                return;
            }

            try
            {
                // TypeNameHandling.Objects embeds a type name with a simple assembly name in each
                // object, so the JSON can be deserialized back to the original types.
                var metaData = JObject.FromObject(result.MetaData,
                    new JsonSerializer
                    {
                        TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                        TypeNameHandling = TypeNameHandling.Objects
                    });

                record.MetaData = metaData;
                record.MetaDataType = result.MetaData.GetType();

                if (result.ExecutionState == State.ExecutionFailed)
                {
                    // If this conversion or the generator throws, the catch is reached after
                    // MetaData is already set, so the record keeps its metadata but gets no
                    // FailureId or ErrorCode.
                    UInt32 errorLevel = Convert.ToUInt32(result.MetaData.ToolError);
                    WarrantyGenerator warrantyGenerator = new WarrantyGenerator(result.Id, errorLevel, systemInfo.SerialNumber, null, result.StartTime);

                    if(warrantyGenerator.IsValid == true)
                    {
                        record.FailureId = warrantyGenerator.ToString();
                        record.ErrorCode = warrantyGenerator.ErrorCode;
                    }
                }
            }
            catch (Exception)
            {
                // Unable to serialize metadata, so don't save it.
            }
        }

        private static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
        #endregion
    }
}
