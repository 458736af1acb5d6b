/*
 * Turns diagnostic history records into telemetry events, one per record, and also offers a static
 * start-up event that is written only for administrators. WriteLog walks the records and hands
 * each one to the private RaiseEvent. That method builds a dictionary of string properties from
 * the command line, the entry assembly's name and version, and the record's fields, then passes it
 * to Telemetry.TelemetryLogsWriteEvent tagged as a test result. The test name comes from a fixed
 * table keyed by test ID, and a pass ID is computed only when the result is a pass.
 */
namespace WelroLia
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using ToolFrameworkPackage;

    /// <summary>
    /// Logging for Telemetry
    /// />/// </summary>
    public class TelemetryLogger : ILogWriter
    {
        /// <summary>
        /// The platform
        /// </summary>
        private IPlatform platform;

        /// <summary>
        /// The system information
        /// </summary>
        private ISystemInfo systemInfo;

        /// <summary>
        /// The Diagnostic infrastructure
        /// </summary>
        private ICeementSystem ceementSystem;

        /// <summary>
        /// The CSO
        /// </summary>
        private string cso;

        /// <summary>
        /// The test name table, mapping test IDs to test names.
        /// </summary>
        private static IDictionary<string, string> TestNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "9AE304C8-AC29-41F2-B3FC-A19882D5683C", "DisplayTest" },
            { "50d4829e-e790-45af-a721-c944b7126928", "ExtendedDST" },
            { "53A826D5-9440-4B66-8CAB-BF8A44956A7E", "ShortDST" },
            { "1B7B1766-3013-4C99-90C5-6AD8234988C8", "VideoExtendedMemoryTest" },
            { "0699814C-9C5F-46AD-8C9D-A1C61A163F2B", "VideoShortMemoryTest" },
            { "133336DB-AD99-4B4E-B4B3-C5BF376F510C", "Keyboard" },
            { "004E5668-AC98-4AC8-BD66-4E660CC06FC0", "Keyboard" },
            { "A427D36B-CBD7-43F7-9A97-75F45E387983", "CpuStressTest" },
            { "9EB104B7-BBFA-4297-A8C1-68BD0749A5BA", "LoopbackTest" },
            { "2b3bf394-b7b1-4143-9a60-fbece16eae81", "PingTest" },
            { "4e9e1ce2-4e01-4cf0-bb65-5ccd4b82edc3", "IRQTest" },
            { "3006e6d6-5ab9-414c-a53b-86e19e9ff4fd", "ROMTest" },
            { "D67DF325-4835-4766-B35E-F65D92D8474E", "WirelessTest" },
            { "855CAF66-B69F-46E8-B9D1-4C1582494D19", "CPUStressComponentTest" },
            { "9F8E8EE1-02F7-414F-87E0-24FC8798E6B7", "DiskReadVerify" },
            { "44AE378E-0FA4-456A-AE8F-F4A801202B79", "VideoPaletteTest" },
            { "8E2374D3-9406-41DE-A634-B9D0FA7803BD", "AudioToneTest" },
            { "C5EDD890-DECE-4615-AC77-5E41DD19B248", "DragAndDropTest" },
            { "607B14C3-AAB0-4B48-8B3F-FB35B5F74662", "PointerTest" },
            { "94B6E0D7-9193-4478-95EE-63C68953E262", "SmartCheckTest" },
            { "CE813C65-BFBE-4A52-9007-D8D9BE06C35D", "ACPowerCheckCentennial" },
            { "A088469F-B159-4D7E-B4F9-0F1ED77A95AF", "BatteryLogicTest" },
            { "B088469F-B159-4D7E-B4F9-0F1ED77A95AA", "BatteryStatusTest" },
            { "BC48B07E-3DFF-4256-9FBC-8A4E74BD503C", "CPUStressComponentTestFast" },
            { "64819556-07A0-42C4-A925-BBA17AF6DB61", "StorageDiscovery" },
            { "67623CAE-0B7C-4B51-8773-355CF3514B89", "CsvParsing" },
            { "4e9e1ce2-4e01-4cf0-bb65-5ccd4b82edc4", "WifiIRQTest" },
            { "3006e6d6-5ab9-414c-a53b-86e19e9ff4fe", "WifiROMTest" },
            { "9DFF918D-5180-4B7D-B2CD-E0D2B11D95E0", "WebcamTest" },
            { "BD100CBE-68C7-4B6C-99D3-AAB60E3F780E", "UefiMemoryTest" },
            { "AE9A0F31-A2F0-4F44-80AE-9153B908E611", "MediaStressWrapper" }
        };

        /// <summary>
        /// Prevents a default instance of the <see cref="TelemetryLogger"/> class from being created.
        /// />/// </summary>
        private TelemetryLogger()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryLogger"/> class.
        /// />/// </summary>
        /// <param name="platform">The platform.</param>
        /// <param name="systemInfo">The system information.</param>
        /// <param name="ceementSystem">Diagnostic infrastructure.</param>
        /// <param name="cso">The CSO.</param>
        public TelemetryLogger(IPlatform platform, ISystemInfo systemInfo, ICeementSystem ceementSystem, string cso)
        {
            this.platform = platform;
            this.systemInfo = systemInfo;
            this.ceementSystem = ceementSystem;
            this.cso = cso;
        }

        /// <summary>
        /// Writes the logs.
        /// />/// </summary>
        /// <param name="records">The records.</param>
        public void WriteLog(IEnumerable<HistoryRecord> records)
        {
            // Events are written in the order the sequence yields the records. An empty sequence
            // writes nothing, and a null sequence throws at the foreach.
            foreach (var historyRecord in records)
            {
                this.RaiseEvent(historyRecord);
            }
        }

        /// <summary>
        /// Raises the event.
        /// />/// </summary>
        public static void RaiseEvent()
        {
            // Non-administrators return silently, so the start-up event exists only when this
            // check passes.
            if (!UserInterface.UserIsAdministrator())
            {
                return;
            }

            // Builds the same Command, Application and Version properties as the per-record event,
            // but tags the write with the Started instance ID instead of TestResult.
            var testProperties = new Dictionary<string, string>();
            // The arguments, including the program path that GetCommandLineArgs puts first, are
            // joined with single spaces. Arguments that contained spaces can no longer be told
            // apart in the result.
            testProperties.Add("Command", string.Join(" ", Environment.GetCommandLineArgs()));
            testProperties.Add("Application", Assembly.GetEntryAssembly().GetName().Name);
            testProperties.Add("Version", Assembly.GetEntryAssembly().GetName().Version.ToString());

            Telemetry.TelemetryLogsWriteEvent(testProperties, System.Diagnostics.EventLogEntryType.Information, EventLoggerInstanceId.Started);
        }

        /// <summary>
        /// Raises the event.
        /// </summary>
        /// <param name="record">The record.</param>
        private void RaiseEvent(HistoryRecord record)
        {
            // Dictionary.Add throws on a repeated key, so every property name added below must
            // stay unique.
            var testProperties = new Dictionary<string, string>();
            testProperties.Add("Command", string.Join(" ", Environment.GetCommandLineArgs()));

            testProperties.Add("Application", Assembly.GetEntryAssembly().GetName().Name);
            testProperties.Add("Version", Assembly.GetEntryAssembly().GetName().Version.ToString());
            testProperties.Add("TestName", this.GetTestName(record));
            testProperties.Add("TestId", record.Id.ToString());
            testProperties.Add("TestVersion", record.ToolVersion);
            // "o" is the round-trip ISO 8601 format, which keeps fractional seconds and the time's
            // kind marker. The Universal pair converts to UTC first, so both the local and the UTC
            // clock are recorded.
            testProperties.Add("StartTime", record.StartTime.ToString("o"));
            testProperties.Add("StopTime", record.StopTime.ToString("o"));
            testProperties.Add("UniversalStartTime", record.StartTime.ToUniversalTime().ToString("o"));
            testProperties.Add("UniversalStopTime", record.StopTime.ToUniversalTime().ToString("o"));
            // The text is the name of the same value that GetPassId compares against
            // State.ExecutionPassed.
            testProperties.Add("Result", record.Result.ToString());
            // This is an empty string unless the result passed.
            testProperties.Add("PassId", this.GetPassId(record));
            // FailureId and ErrorCode are copied as given. A null value is stored as null, since
            // Dictionary accepts null values.
            testProperties.Add("FailureId", record.FailureId);
            testProperties.Add("ErrorCode", record.ErrorCode);

            Telemetry.TelemetryLogsWriteEvent(testProperties, System.Diagnostics.EventLogEntryType.Information, EventLoggerInstanceId.TestResult);
        }

        /// <summary>
        /// Looks up the record's ID text in the case-insensitive table, so a lowercase ID string
        /// still matches an uppercase key. An ID that has no entry yields "-" rather than throwing.
        /// </summary>
        private string GetTestName(HistoryRecord record)
        {
            var testId = record.Id.ToString();
            if (!TestNames.ContainsKey(testId))
            {
                return "-";
            }

            return TestNames[testId];
        }

        private string GetPassId(HistoryRecord record)
        {
            // Any State other than ExecutionPassed gives an empty PassId.
            if (record.Result != State.ExecutionPassed)
            {
                return string.Empty;
            }

            // For a passed record, the pass ID is built from the record ID, the official Windows
            // app type, and the same version string written to the Version property.
            return PassID.CalculatePassID(record.Id, PassID.AppType.OfficialWindows, Assembly.GetEntryAssembly().GetName().Version.ToString());
        }
    }
}
