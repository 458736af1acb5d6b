/*
 * Runs the hardware diagnostics that the command line switches on, using the local diagnostics
 * service, and reports each test's progress and outcome to a state-data handler.
 * OCFUserAgreesToRunThisApplication must run first: after an optional agreement it registers one
 * handler action per test in every enabled group and posts the initial state data. RunTests then
 * walks the same groups in the same order. For each group it checks that the service answers,
 * keeps only the tests the service lists as supported, posts a session, polls once a second until
 * the tools appear and again until none is running, and turns history-record metadata into
 * per-test result lines and an overall result. The static fields are shared by every method: the
 * localizer, the language and country codes, the handler, and the progress list that maps service
 * tool Ids back to handler action indexes.
 */
using HP.OCF.StateData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SureCheck.Models;
using SureCheck.WcfService;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ToolFrameworkPackage;

namespace WelroLia
{
    /// <summary>
    /// Static class to define tests that will accept a command line containing tests
    /// </summary>
    public static class OcfTestRunner
    {
        #region Private Variables

        /// <summary>
        /// Localizer instance
        /// </summary>
        private static Director localizer = Director.Instance;

        /// <summary>
        /// UI language taken from the current thread
        /// </summary>
        private static string uiLanguageFromThread = UILanguageFromThread();

        /// <summary>
        /// Language code from the command line or the UI language
        /// </summary>
        private static string languageCode = string.IsNullOrEmpty(OcfCommandLine.LanguageCode) ? uiLanguageFromThread.Substring(0, 2) : OcfCommandLine.LanguageCode;

        /// <summary>
        /// Country code from the command line or the UI language
        /// </summary>
        private static string countryCode = string.IsNullOrEmpty(OcfCommandLine.CountryCode) ? uiLanguageFromThread.Substring(3, 2) : OcfCommandLine.CountryCode;

        /// <summary>
        /// Handler used to log state data
        /// </summary>
        private static StateDataHandler stateDataHandler = new StateDataHandler(OcfCommandLine.SessionID, OcfCommandLine.EnableStateData, OcfCommandLine.VerboseMode, OcfCommandLine.Source, countryCode, languageCode, Assembly.GetExecutingAssembly().GetName().Version.ToString(), OcfCommandLine.Context);

        /// <summary>
        /// Event logger source
        /// </summary>
        private const string eventLoggerSource = "OCF";

        /// <summary>
        /// This is to keep track of progress
        /// </summary>
        private static List<ActionProgress> progressList = new List<ActionProgress>();

        /// <summary>
        /// Fast system tests
        /// </summary>
        private static IEnumerable<TestToRun> fastSystemTests = new TestToRun[]
        {
            new TestToRun { Name = "Short Drive Self-Test", Id = new Guid("53a826d5-9440-4b66-8cab-bf8a44956a7e"), dictionary = OcfTestDictionaries.shortDstToolName },
            new TestToRun { Name = "IRQ Test", Id = new Guid("4e9e1ce2-4e01-4cf0-bb65-5ccd4b82edc3"), dictionary = OcfTestDictionaries.irqTestDictionary }, 
            new TestToRun { Name = "ROM Test", Id = new Guid("3006e6d6-5ab9-414c-a53b-86e19e9ff4fd"), dictionary = OcfTestDictionaries.romTestDictionary },
            new TestToRun { Name = "Fast CPU Stress Test", Id = new Guid("bc48b07e-3dff-4256-9fbc-8a4e74bd503c"), dictionary = OcfTestDictionaries.cpuStressComponentTestFastDictionary },
        };

        /// <summary>
        /// Battery 
        /// </summary>
        private static IEnumerable<TestToRun> batteryTests = new TestToRun[]
        {
            new TestToRun { Name = "Battery Check", Id = new Guid("a088469f-b159-4d7e-b4f9-0f1ed77a95af"), dictionary = OcfTestDictionaries.batteryToolName }
        };

        /// <summary>
        /// Short drive self-test
        /// </summary>
        private static IEnumerable<TestToRun> dstTests = new TestToRun[]
        {
            new TestToRun { Name = "Short Drive Self-Test", Id=new Guid("53a826d5-9440-4b66-8cab-bf8a44956a7e"), dictionary = OcfTestDictionaries.shortDstToolName}
        };

        /// <summary>
        /// Video memory fast check
        /// </summary>
        private static IEnumerable<TestToRun> videoMemoryFastCheckTests = new TestToRun[]
        {
            new TestToRun { Name = "Video Memory Fast Check", Id = new Guid("0699814c-9c5f-46ad-8c9d-a1c61a163f2b"), dictionary = OcfTestDictionaries.videoMemoryFastCheckDictionary }
        };

        /// <summary>
        /// Video extended memory check
        /// </summary>
        private static IEnumerable<TestToRun> videoExtendedMemoryCheckTests = new TestToRun[]
        {
            new TestToRun { Name = "Video Extended Memory Check", Id = new Guid("1b7b1766-3013-4c99-90c5-6ad8234988c8"), dictionary = OcfTestDictionaries.videoExtendedMemoryCheckDictionary }
        };

        /// <summary>
        /// CPU stress test
        /// </summary>
        private static IEnumerable<TestToRun> cpuStressComponentTests = new TestToRun[]
        {
            new TestToRun { Name = "CPU Stress Test", Id = new Guid("855caf66-b69f-46e8-b9d1-4c1582494d19"), dictionary = OcfTestDictionaries.cpuStressComponentTestDictionary }
        };

        /// <summary>
        /// Fast CPU stress test
        /// </summary>
        private static IEnumerable<TestToRun> cpuStressComponentFastTests = new TestToRun[]
        {
            new TestToRun { Name = "Fast CPU Stress Test", Id = new Guid("bc48b07e-3dff-4256-9fbc-8a4e74bd503c"), dictionary = OcfTestDictionaries.cpuStressComponentTestFastDictionary }
        };

        /// <summary>
        /// Wired IRQ test
        /// </summary>
        private static IEnumerable<TestToRun> irqWiredTests = new TestToRun[]
        {
            new TestToRun { Name = "IRQ Test", Id = new Guid("4e9e1ce2-4e01-4cf0-bb65-5ccd4b82edc3"), dictionary = OcfTestDictionaries.irqTestDictionary }
        };

        /// <summary>
        /// Wired ROM test
        /// </summary>
        private static IEnumerable<TestToRun> romWiredTests = new TestToRun[]
        {
            new TestToRun { Name = "ROM Test", Id = new Guid("3006e6d6-5ab9-414c-a53b-86e19e9ff4fd"), dictionary = OcfTestDictionaries.romTestDictionary }
        };

        /// <summary>
        /// Wifi IRQ test
        /// </summary>
        private static IEnumerable<TestToRun> irqWifiTests = new TestToRun[]
        {
            new TestToRun { Name = "IRQ Test", Id = new Guid("4e9e1ce2-4e01-4cf0-bb65-5ccd4b82edc4"), dictionary = OcfTestDictionaries.irqTestDictionary }
        };

        /// <summary>
        /// Wifi ROM test
        /// </summary>
        private static IEnumerable<TestToRun> romWifiTests = new TestToRun[]
        {
            new TestToRun { Name = "ROM Test", Id = new Guid("3006e6d6-5ab9-414c-a53b-86e19e9ff4fe"), dictionary = OcfTestDictionaries.romTestDictionary }
        };

        /// <summary>
        /// AC adapter test
        /// </summary>
        private static IEnumerable<TestToRun> acAdapterTests = new TestToRun[]
        {
            new TestToRun { Name = "AC Adapter Test", Id = new Guid("CE813C65-BFBE-4A52-9007-D8D9BE06C35D"), dictionary = OcfTestDictionaries.acAdapterTestDictionary }
        };

        /// <summary>
        /// Disk read verify test
        /// </summary>
        private static IEnumerable<TestToRun> diskReadVerifyTests = new TestToRun[]
        {
            new TestToRun { Name = "Disk Read Verify", Id = new Guid("9f8e8ee1-02f7-414f-87e0-24fc8798e6b7"), dictionary = OcfTestDictionaries.diskReadVerifyDictionary }
        };

        #endregion Private Variables

        #region Public Methods

        /// <summary>
        /// Main public method to execute all configured tests
        /// </summary>
        public static void RunTests()
        {
            // Each enabled switch starts a full blocking run of its group, so groups run one after
            // another in this fixed order. That order matches InitializeTests, so every group's
            // actions were registered before its run begins.
            if (OcfCommandLine.FastSystemTests)
            {
                // The fast system group posts its four tests in a single session, so they are
                // polled and reported together rather than one at a time.
                RunTests(fastSystemTests);
            }

            if (OcfCommandLine.BatteryTest)
            {
                RunTests(batteryTests);
            }

            // The short drive self-test is also part of the fast system group, so setting both
            // switches runs it twice, in two separate sessions.
            if (OcfCommandLine.ShortDst)
            {
                RunTests(dstTests);
            }

            if (OcfCommandLine.VideoMemoryFastCheckTest)
            {
                RunTests(videoMemoryFastCheckTests);
            }

            if (OcfCommandLine.VideoExtendedMemoryCheckTest)
            {
                RunTests(videoExtendedMemoryCheckTests);
            }

            if (OcfCommandLine.CpuStressComponentTest)
            {
                RunTests(cpuStressComponentTests);
            }

            // The fast CPU stress entry is also in the fast system group, so this switch and
            // FastSystemTests together run it twice.
            if (OcfCommandLine.CpuStressComponentFastTest)
            {
                RunTests(cpuStressComponentFastTests);
            }

            if (OcfCommandLine.IrqWiredTest)
            {
                RunTests(irqWiredTests);
            }

            if (OcfCommandLine.RomWiredTest)
            {
                RunTests(romWiredTests);
            }

            // The wifi IRQ and ROM entries share their name and dictionary with the wired ones but
            // carry their own Ids, so the service and the progress list treat them as separate
            // tools.
            if (OcfCommandLine.IrqWifiTest)
            {
                RunTests(irqWifiTests);
            }

            if (OcfCommandLine.RomWifiTest)
            {
                RunTests(romWifiTests);
            }

            if (OcfCommandLine.AcAdapterTest)
            {
                RunTests(acAdapterTests);
            }

            if (OcfCommandLine.DiskReadVerifyTest)
            {
                RunTests(diskReadVerifyTests);
            }
        }

        /// <summary>
        /// Show agreement dialog and run the application if user agrees
        /// </summary>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public static bool OCFUserAgreesToRunThisApplication(string applicationName)
        {
            // When SilentMode is false, tests are initialized and true is returned without asking.
            // Only in silent mode does the handler show the agreement dialog.
            if (!OcfCommandLine.SilentMode)
            {
                InitializeTests();
                return true;
            }

            // On refusal nothing is initialized and false is returned, so progressList stays
            // empty. RunTests finds tool Ids only through progressList, so it would post no
            // running or completed status for any tool.
            bool isUserAgreed = stateDataHandler.ShowAgreementDialog(applicationName);

            if (isUserAgreed)
            {
                InitializeTests();
            }

            return isUserAgreed;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Initialize systems under test
        /// </summary>
        private static void InitializeTests()
        {
            // Every enabled group registers its actions here in the same order RunTests later
            // uses. Each group's numbering goes on from the groups before it.
            if (OcfCommandLine.FastSystemTests)
            {
                InitializeTests(fastSystemTests);
            }

            if (OcfCommandLine.BatteryTest)
            {
                InitializeTests(batteryTests);
            }

            if (OcfCommandLine.ShortDst)
            {
                InitializeTests(dstTests);
            }

            if (OcfCommandLine.VideoMemoryFastCheckTest)
            {
                InitializeTests(videoMemoryFastCheckTests);
            }

            if (OcfCommandLine.VideoExtendedMemoryCheckTest)
            {
                InitializeTests(videoExtendedMemoryCheckTests);
            }

            if (OcfCommandLine.CpuStressComponentTest)
            {
                InitializeTests(cpuStressComponentTests);
            }

            if (OcfCommandLine.CpuStressComponentFastTest)
            {
                InitializeTests(cpuStressComponentFastTests);
            }

            if (OcfCommandLine.IrqWiredTest)
            {
                InitializeTests(irqWiredTests);
            }

            if (OcfCommandLine.RomWiredTest)
            {
                InitializeTests(romWiredTests);
            }

            if (OcfCommandLine.IrqWifiTest)
            {
                InitializeTests(irqWifiTests);
            }

            if (OcfCommandLine.RomWifiTest)
            {
                InitializeTests(romWifiTests);
            }

            if (OcfCommandLine.AcAdapterTest)
            {
                InitializeTests(acAdapterTests);
            }

            if (OcfCommandLine.DiskReadVerifyTest)
            {
                InitializeTests(diskReadVerifyTests);
            }

            // The initial state data is posted once, after all enabled groups have added their
            // actions, so any action added later would miss this post.
            stateDataHandler.PostInitialStateData();
        }

        /// <summary>
        /// Initialize systems under test
        /// </summary>
        /// <param name="tests"></param>
        private static void InitializeTests(IEnumerable<TestToRun> tests)
        {
            // testIndex goes on from the actions earlier groups added, so every test of every
            // enabled group gets its own action index. Later lookups go by Id and take the first
            // entry with a matching Id.
            int testIndex = progressList.Count;
            foreach (TestToRun test in tests)
            {
                // The dictionary key is the full culture string from UILanguageFromThread, such as
                // "fr-FR", not the two-letter language code. When the key is missing, the test's
                // English Name is used.
                string toolName = GetToolName(uiLanguageFromThread, test);
                stateDataHandler.AddAction(testIndex, toolName,
                    StateData_ActionType.Default);

                // Each entry ties the service's tool Id to its handler action index. Both percents
                // start at 0, so ShowProgress first posts only when a reported value differs from
                // zero.
                progressList.Add(new ActionProgress { ActionIdIndex = testIndex, Id = test.Id, ActionPercent = 0, PercentComplete = 0 });
                testIndex++;
            }
        }

        /// <summary>
        /// Execute systems under test
        /// </summary>
        /// <param name="tests"></param>
        private static void RunTests(IEnumerable<TestToRun> tests)
        {
            // The readiness check makes one Get call with no retry. A null reply marks every test
            // in the group as not run, posts a failed overall result with the timeout text, and
            // returns without creating a session.
            if (!WaitForWebServerToBeReady())
            {
                string errorMessage = GetLocalizedString("WebServerTimeout", "Server timeout.");
                LogStateDataError(tests, errorMessage, null);
                LogEventError(EventLoggerInstanceId.WebServerTimeout, errorMessage);
                return;
            }

            Task.Delay(1000).Wait();

            // ToList runs the lazy GetApplicableTests iterator exactly once. The supported-test
            // query and its event-log entries for unsupported tests therefore happen here only,
            // not again at Count or Select.
            List<TestToRun> applicableTests = GetApplicableTests(tests).ToList();
            // When nothing in the group is supported, the empty list is passed rather than null.
            // In condensed mode, LogStateDataError then reports each test as unknown or
            // non-applicable instead of merely not run.
            if (applicableTests.Count() == 0)
            {
                string errorMessage = GetLocalizedString("CannotExecuteDiagnostics", "Cannot execute unknown or non-applicable diagnostics.");
                LogStateDataError(tests, errorMessage, applicableTests);
                LogEventError(EventLoggerInstanceId.UnknownTest, errorMessage);
                return;
            }

            // Only the applicable tests are posted, each reduced to a ToolStatus that carries just
            // Name and Id. The session id and launch point come from the command line.
            SessionModel session = SessionsClient.Post(applicableTests.Select(item => { return new ToolStatus { Name = item.Name, Id = item.Id }; }),
                OcfCommandLine.SessionID,
                OcfCommandLine.LaunchPoint);

            // A null session means the post produced no session. Null is passed as the applicable
            // list, so each test is reported as "Not run" and the overall result is Fail.
            if (session == null)
            {
                string errorMessage = GetLocalizedString("FailedToExecuteDiagnostics", "Failed to execute diagnostics.");
                LogStateDataError(tests, errorMessage, null);
                LogEventError(EventLoggerInstanceId.CannotExecuteTest, errorMessage);
                return;
            }

            // The URL is kept because every later poll fetches the session by URL and overwrites
            // the session variable with the reply.
            string sessionUrl = session.Url;

            // loop until execution starts
            ToolFrameworkPackage.Status status;
            // Start-up poll: once a second, until the status list holds at least as many entries
            // as tests were posted and every entry has a non-empty Name. A poll that returns no
            // session or no status simply loops again.
            while (true)
            {
                Task.Delay(1000).Wait();
                session = SessionsClient.Get(sessionUrl);
                status = session?.Status;
                if (status != null && status.Statuses != null)
                {
                    if (status.Statuses.Count >= applicableTests.Count)
                    {
                        if (!status.Statuses.Any(s => string.IsNullOrEmpty(s.Name)))
                        {
                            break;
                        }
                    }
                }
            }

            // Once the tools are listed, every status whose Id appears in progressList is marked
            // Running with 1 as both action and overall percent. Statuses with unknown Ids are
            // skipped.
            foreach (var toolStatus in status.Statuses)
            {
                ActionProgress actionProgress = progressList.FirstOrDefault(p => p.Id == toolStatus.Id);
                if (actionProgress != null)
                {
                    stateDataHandler.PostUpdateActionStatus(actionProgress.ActionIdIndex, StateData_ActionStatus.Running, null, 1, 1);
                }
            }

            // loop until execution ends
            ToolFrameworkPackage.Status endStatus;
            // Completion poll: the loop breaks only when the session reports Executing as false
            // and no tool is in the Running state. Until then, each poll with a readable status
            // forwards changed percentages through ShowProgress.
            while (true)
            {
                Task.Delay(1000).Wait();
                session = SessionsClient.Get(sessionUrl);
                endStatus = session?.Status;
                if (endStatus != null && endStatus.Statuses != null)
                {
                    if (!endStatus.Executing && !endStatus.Statuses.Any(s => s.State == State.Running))
                    {
                        break;
                    }

                    ShowProgress(progressList, endStatus);
                }
            }

            // session holds the reply from the poll that ended the loop, so it is non-null here.
            // Its StartTime selects the history, and the HistoryRecord2 sequence is accepted as
            // IEnumerable<HistoryRecord> through IEnumerable covariance.
            IEnumerable<HistoryRecord2> historyRecords = GetHistoryRecords(session);
            // For each known tool, in this order: it is marked Completed with 100 action percent
            // and 99 overall percent, its result lines are added, and then either all results
            // (verbose) or a condensed result from the tool's own State is posted.
            foreach (var toolStatus in endStatus.Statuses)
            {
                ActionProgress actionProgress = progressList.FirstOrDefault(p => p.Id == toolStatus.Id);
                if (actionProgress != null)
                {
                    stateDataHandler.PostUpdateActionStatus(actionProgress.ActionIdIndex, StateData_ActionStatus.Completed, null, 100, 99);
                    AddActionResult(historyRecords, toolStatus, actionProgress.ActionIdIndex);

                    if (OcfCommandLine.VerboseMode)
                    {
                        stateDataHandler.PostVerboseActionResults(actionProgress.ActionIdIndex);
                    }
                    else
                    {
                        stateDataHandler.PostCondensedActionResults(actionProgress.ActionIdIndex,
                            GetStateData_StatusResult(toolStatus));
                    }
                }
            }

            // The overall result is derived from every status in the final session, so one
            // cancelled or failed tool changes the session outcome. Fixed one- and two-second
            // pauses surround the post.
            Task.Delay(1000).Wait();
            stateDataHandler.PostOverallStatusResult(GetStateData_StatusResult(session));
            Task.Delay(2000).Wait();
        }

        /// <summary>
        /// Add current action results
        /// </summary>
        /// <param name="historyRecords"></param>
        /// <param name="toolStatus"></param>
        /// <param name="actionId"></param>
        private static void AddActionResult (IEnumerable<HistoryRecord> historyRecords, ToolStatus toolStatus, int actionId)
        {
            // ParseRecordMetadata sets at most one typed data field on the result, so at most one
            // branch below can match and the order of checks does not change the outcome.
            StateDataResult stateDataResult = GetStateDataResult(toolStatus, historyRecords);

            // Short-Dst
            if (stateDataResult.DSTData != null)
            {
                AddActionResultShortDST(toolStatus, actionId, stateDataResult);
                return;
            }

            // Battery
            if (stateDataResult.BatteryData != null)
            {
                AddActionResultBattery(toolStatus, actionId, stateDataResult);
                return;
            }

            // CPU
            if (stateDataResult.CPUData != null)
            {
                AddActionResultCPU(toolStatus, actionId, stateDataResult);
                return;
            }

            // Net
            if (stateDataResult.NetData != null)
            {
                AddActionResultNet(toolStatus, actionId, stateDataResult);
                return;
            }

            // DiskRead
            if (stateDataResult.DiskReadData != null)
            {
                AddActionResultDiskRead(toolStatus, actionId, stateDataResult);
                return;
            }

            // CdmVideoDiag
            if (stateDataResult.CdmVideoDiagData != null)
            {
                AddActionResultCdmVideoDiag(toolStatus, actionId, stateDataResult);
                return;
            }

            // ACPowerResult
            if (stateDataResult.AcAdapterData != null)
            {
                AddActionResultACPowerResult(toolStatus, actionId, stateDataResult);
                return;
            }

            // This point is reached when no typed field was set. That covers a missing history
            // record as well as null, unrecognized or unparsable metadata. One result line with
            // "-" as its name is added, using the failure code and the tool's result id.
            LogEventWarning(EventLoggerInstanceId.MissingHistoryRecord,
                string.Format("History record not found for tool {0}", toolStatus.Id));
            stateDataHandler.AddActionResult(actionId, GetActionResultCode(stateDataResult), "-",
                GetStateData_ResultId(toolStatus));
        }

        /// <summary>
        /// Add Short-Dst action results
        /// </summary>
        /// <param name="toolStatus"></param>
        /// <param name="actionId"></param>
        /// <param name="stateDataResult"></param>
        private static void AddActionResultShortDST(ToolStatus toolStatus, int actionId, StateDataResult stateDataResult)
        {
            // Adds one result line per drive listed in the metadata, labelled with the drive
            // letter and model. A drive letter "C:" and model "M" give "C:   ( M )".
            string resultCode = GetActionResultCode(stateDataResult);
            StateData_ResultId resultId = GetStateData_ResultId(toolStatus);

            foreach (var stateDataResultHdd in stateDataResult.DSTData.AvailableHdds)
            {
                string actionResultName =
                    string.Format("{0}   ( {1} )", stateDataResultHdd.DriveLetter, stateDataResultHdd.Model);

                // A drive counts as tested when any instance string reported by the service
                // contains its model text. It then gets the tool's code and result id. Other
                // drives get "-" and NotRun.
                if (toolStatus.Instances?.FirstOrDefault(i => stateDataResultHdd.Model != null && i.Contains(stateDataResultHdd.Model)) != null)
                {
                    // hardware was executed
                    stateDataHandler.AddActionResult(actionId, resultCode, actionResultName, resultId);
                }
                else
                {
                    // was not executed
                    stateDataHandler.AddActionResult(actionId, "-", actionResultName, StateData_ResultId.NotRun);
                }
            }
        }

        /// <summary>
        /// Add Battery action results
        /// </summary>
        /// <param name="toolStatus"></param>
        /// <param name="actionId"></param>
        /// <param name="stateDataResult"></param>
        private static void AddActionResultBattery(ToolStatus toolStatus, int actionId, StateDataResult stateDataResult)
        {
            // result id
            StateData_ResultId resultId = GetStateData_ResultId(toolStatus);

            // Each of the three battery slots adds a line only when its result string is non-null,
            // so a machine with one battery gets one line. Only an exact, case-sensitive "OK"
            // counts as good. Any other value is reported as defective with the record's failure
            // code.
            if (stateDataResult.BatteryData.Primary_TestresultString != null)
            {
                if (stateDataResult.BatteryData.Primary_TestresultString == "OK")
                {
                    string message = GetLocalizedString("PrimaryBatteryIsOK", "Primary battery is OK.");
                    stateDataHandler.AddActionResult(actionId, "-", message, StateData_ResultId.NoIssuesFound);
                }
                else
                {
                    // default or anything that is not OK
                    string message = GetLocalizedString("PrimaryBatteryIsDefective", "Primary battery is defective.");
                    // The defective line takes its result id from the tool's final State, not from
                    // the slot's own status value.
                    string resultCode = GetActionResultCode(stateDataResult);
                    stateDataHandler.AddActionResult(actionId, resultCode, message, resultId);
                }
            }

            if (stateDataResult.BatteryData.Second_TestresultString != null)
            {
                if (stateDataResult.BatteryData.Second_TestresultString == "OK")
                {
                    string message = GetLocalizedString("SecondBatteryIsOK", "Second battery is OK.");
                    stateDataHandler.AddActionResult(actionId, "-", message, StateData_ResultId.NoIssuesFound);
                }
                else
                {
                    // default or anything that is not OK
                    string message = GetLocalizedString("SecondBatteryIsDefective", "Second battery is defective.");
                    string resultCode = GetActionResultCode(stateDataResult);
                    stateDataHandler.AddActionResult(actionId, resultCode, message, resultId);
                }
            }

            if (stateDataResult.BatteryData.Third_TestresultString != null)
            {
                if (stateDataResult.BatteryData.Third_TestresultString == "OK")
                {
                    string message = GetLocalizedString("ThirdBatteryIsOK", "Third battery is OK.");
                    stateDataHandler.AddActionResult(actionId, "-", message, StateData_ResultId.NoIssuesFound);
                }
                else
                {
                    // default or anything that is not OK
                    string message = GetLocalizedString("ThirdBatteryIsDefective", "Third battery is defective.");
                    string resultCode = GetActionResultCode(stateDataResult);
                    stateDataHandler.AddActionResult(actionId, resultCode, message, resultId);
                }
            }
        }

        /// <summary>
        /// Add CPU action results
        /// </summary>
        /// <param name="toolStatus"></param>
        /// <param name="actionId"></param>
        /// <param name="stateDataResult"></param>
        private static void AddActionResultCPU(ToolStatus toolStatus, int actionId, StateDataResult stateDataResult)
        {
            // The CPU, network, disk read and video handlers each add a single line named "-".
            // Their parsed data serves only to choose the branch, and the line's contents come
            // from FailureId and the tool State.
            string resultCode = GetActionResultCode(stateDataResult);
            StateData_ResultId resultId = GetStateData_ResultId(toolStatus);
            string actionResultName = "-";
            stateDataHandler.AddActionResult(actionId, resultCode, actionResultName, resultId);
        }

        /// <summary>
        /// Add Net action results
        /// </summary>
        /// <param name="toolStatus"></param>
        /// <param name="actionId"></param>
        /// <param name="stateDataResult"></param>
        private static void AddActionResultNet(ToolStatus toolStatus, int actionId, StateDataResult stateDataResult)
        {
            // Same single "-" line as the CPU handler. The parsed network data is not read here.
            string resultCode = GetActionResultCode(stateDataResult);
            StateData_ResultId resultId = GetStateData_ResultId(toolStatus);

            string actionResultName = "-";

            stateDataHandler.AddActionResult(actionId, resultCode, actionResultName, resultId);
        }

        /// <summary>
        /// Add DiskRead action results
        /// </summary>
        /// <param name="toolStatus"></param>
        /// <param name="actionId"></param>
        /// <param name="stateDataResult"></param>
        private static void AddActionResultDiskRead(ToolStatus toolStatus, int actionId, StateDataResult stateDataResult)
        {
            // Same single "-" line as the CPU handler. The parsed DriveIndex is not used in the
            // line.
            string resultCode = GetActionResultCode(stateDataResult);
            StateData_ResultId resultId = GetStateData_ResultId(toolStatus);

            string actionResultName = "-";

            stateDataHandler.AddActionResult(actionId, resultCode, actionResultName, resultId);
        }

        /// <summary>
        /// Add CdmVideoDiag action results
        /// </summary>
        /// <param name="toolStatus"></param>
        /// <param name="actionId"></param>
        /// <param name="stateDataResult"></param>
        private static void AddActionResultCdmVideoDiag(ToolStatus toolStatus, int actionId, StateDataResult stateDataResult)
        {
            // Same single "-" line as the CPU handler, reached when the metadata carried the video
            // diagnostics marker.
            string resultCode = GetActionResultCode(stateDataResult);
            StateData_ResultId resultId = GetStateData_ResultId(toolStatus);

            string actionResultName = "-";

            stateDataHandler.AddActionResult(actionId, resultCode, actionResultName, resultId);
        }

        /// <summary>
        /// Add AcAdapter action results
        /// </summary>
        /// <param name="toolStatus"></param>
        /// <param name="actionId"></param>
        /// <param name="stateDataResult"></param>
        private static void AddActionResultACPowerResult(ToolStatus toolStatus, int actionId, StateDataResult stateDataResult)
        {
            // The line name defaults to "-". It becomes a localized connected or not-connected
            // message only when the metadata included an ACPowerState.
            string resultCode = GetActionResultCode(stateDataResult);
            StateData_ResultId resultId = GetStateData_ResultId(toolStatus);
            string actionResultName = "-";

            // localized action results
            if (stateDataResult.AcAdapterData != null)
            {
                if (stateDataResult.AcAdapterData.ACPowerState != null)
                {
                    if (stateDataResult.AcAdapterData.ACPowerState.IsConnected)
                    {
                        actionResultName = GetLocalizedString("AcAdapterIsConnected", "AC adapter is connected.");
                    }
                    else
                    {
                        actionResultName = GetLocalizedString("AcAdapterIsNotConnected", "AC adapter is not connected.");
                    }
                }
            }
            
            stateDataHandler.AddActionResult(actionId, resultCode, actionResultName, resultId);
        }

        /// <summary>
        /// Show progress bar from current status
        /// </summary>
        /// <param name="progressList"></param>
        /// <param name="status"></param>
        private static void ShowProgress(List<ActionProgress> progressList, ToolFrameworkPackage.Status status)
        {
            // For each status with a known Id, a finished tool reports 100 and a running tool
            // reports an estimate. A post is sent only when the action percent or the overall
            // percent differs from the values stored on the entry, and the new values are stored,
            // so unchanged polls send nothing.
            foreach (var toolStatus in status.Statuses)
            {
                ActionProgress actionProgress = progressList.FirstOrDefault(p => p.Id == toolStatus.Id);
                if (actionProgress != null)
                {
                    StateData_ActionStatus actionStatus = StateData_ActionStatus.Completed;
                    int actionPercent = 100;
                    if (toolStatus.State == State.Running)
                    {
                        actionStatus = StateData_ActionStatus.Running;
                        // Every running tool in the session gets the same estimate, because it is
                        // computed from the whole status and not from the tool itself.
                        actionPercent = GetFakeActionPercent(status);
                    }

                    if (actionProgress.ActionPercent != actionPercent 
                        || actionProgress.PercentComplete != status.PercentComplete)
                    {
                        actionProgress.ActionPercent = actionPercent;
                        actionProgress.PercentComplete = status.PercentComplete;
                        stateDataHandler.PostUpdateActionStatus(actionProgress.ActionIdIndex, actionStatus, null,
                            actionPercent, status.PercentComplete);
                    }
                }
            }
        }

        /// <summary>
        /// Get calculated action percent from total status percentage
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private static int GetFakeActionPercent(ToolFrameworkPackage.Status status)
        {
            // Each running tool counts as the session's PercentComplete and every other tool as
            // 100, then the sum is averaged. Three tools with one running at 40 give
            // (40+100+100)/3 = 80. Integer division truncates: two tools with one at 33 give 133/2
            // = 66. A null or empty list returns 0, which avoids division by zero.
            List<ToolStatus> toolStatuses = status?.Statuses;
            if (toolStatuses == null || toolStatuses.Count == 0)
            {
                return 0;
            }

            int total = 0;
            for (int i = 0; i < status.Statuses.Count; i++)
            {
                if (status.Statuses[i].State == State.Running)
                {
                    total += status.PercentComplete;
                }
                else
                {
                    total += 100;
                }
            }

            return total / toolStatuses.Count;
        }

        /// <summary>
        /// Get state data result code to go along with a result id
        /// </summary>
        /// <param name="stateDataResult"></param>
        /// <returns></returns>
        private static string GetActionResultCode(StateDataResult stateDataResult)
        {
            // FailureId comes from the matched history record. Null or empty yields "-", the same
            // placeholder used for unnamed lines.
            if (!String.IsNullOrEmpty(stateDataResult.FailureId))
            {
                return stateDataResult.FailureId;
            }
            else
            {
                return "-";
            }
        }

        /// <summary>
        /// Get history tool result from status toolstatus list and history records
        /// </summary>
        /// <param name="toolStatus"></param>
        /// <param name="historyRecords"></param>
        /// <returns></returns>
        private static StateDataResult GetStateDataResult(ToolStatus toolStatus, IEnumerable<HistoryRecord> historyRecords)
        {
            // The result starts with the live tool name and a copy of its instance strings, so a
            // usable result exists even without history. When several records share the tool's Id,
            // the first one wins.
            StateDataResult stateDataResult = new StateDataResult();
            stateDataResult.ToolName = toolStatus.Name;
            stateDataResult.Instances = new List<string>();

            if (toolStatus.Instances != null)
            {
                foreach (var instance in toolStatus.Instances)
                {
                    stateDataResult.Instances.Add(instance);
                }
            }

            if (historyRecords == null)
            {
                return stateDataResult;
            }

            HistoryRecord historyRecord = historyRecords.FirstOrDefault(r => r.Id == toolStatus.Id);
            if (historyRecord == null)
            {
                return stateDataResult;
            }

            // A matched record's fields override the live ToolName and fill the remaining fields
            // before the metadata is parsed into typed data.
            stateDataResult.ToolName = historyRecord.ToolName;
            stateDataResult.Id = historyRecord.Id;
            stateDataResult.ToolVersion = historyRecord.ToolVersion;
            stateDataResult.Result = historyRecord.Result;
            stateDataResult.FormattedResult = historyRecord.FormattedResult;
            stateDataResult.ResultCode = historyRecord.ResultCode;
            stateDataResult.ResultType = historyRecord.ResultType;
            stateDataResult.ErrorCode = historyRecord.ErrorCode;
            stateDataResult.FailureId = historyRecord.FailureId;

            ParseRecordMetadata(stateDataResult, historyRecord.MetaData);
            return stateDataResult;
        }

        /// <summary>
        /// Get system tool history records from current tool session
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        private static IEnumerable<HistoryRecord2> GetHistoryRecords(SessionModel session)
        {
            // History is requested by the session's StartTime. Matching records to tools happens
            // later, by Id, in GetStateDataResult.
            return FrameworkClient.GetHistory(session.StartTime);
        }

        /// <summary>
        /// Parse result JSON into state data metadata model
        /// </summary>
        /// <param name="stateDataResult"></param>
        /// <param name="metadata"></param>
        private static void ParseRecordMetadata(StateDataResult stateDataResult, JObject metadata)
        {
            // Null metadata leaves every typed field and MetaData unset, which sends
            // AddActionResult to its generic line.
            if (metadata == null)
            {
                return;
            }

            // The metadata is compacted to one line, and its kind is found by substring search for
            // a type-name marker, tested in the order below. The first marker found decides. For
            // example, text containing both the DST and battery markers is parsed as DST. A null
            // model or any exception stores the raw text, capped, in MetaData instead.
            string json = metadata.ToString(Formatting.None);
            if (json == null)
            {
                stateDataResult.MetaData = GetDefaultMetadata(json);
                return;
            }
            else if (json.Contains("WelroLia.WinDSTMetaData"))
            {
                try
                {
                    WinDSTMetaDataModel winDSTMetadataModel = FromJson<WinDSTMetaDataModel>(json);
                    if (winDSTMetadataModel == null)
                    {
                        stateDataResult.MetaData = GetDefaultMetadata(json);
                        return;
                    }

                    DSTData dstData = new DSTData();
                    dstData.TestName = winDSTMetadataModel.TestName;
                    // A missing AvailableHdds list throws here inside the try, so the catch stores
                    // the raw JSON and no DST data is set.
                    dstData.DeviceCount = winDSTMetadataModel.AvailableHdds.Count;
                    dstData.AvailableHdds = new List<StateDataResultHdd>();

                    foreach (var hdd in winDSTMetadataModel.AvailableHdds)
                    {
                        dstData.AvailableHdds.Add(new StateDataResultHdd
                        {
                            DeviceId = hdd.DeviceId,
                            DriveLetter = hdd.DriveLetter,
                            VolumeLabel = hdd.VolumeLabel,
                            Model = hdd.Model
                        });
                    }

                    stateDataResult.DSTData = dstData;
                }
                catch
                {
                    stateDataResult.MetaData = GetDefaultMetadata(json);
                }
            }
            else if (json.Contains("WelroLia.BatteryMetaData"))
            {
                try
                {
                    BatteryMetaDataModel batteryMetaDataModel = FromJson<BatteryMetaDataModel>(json);
                    if (batteryMetaDataModel == null)
                    {
                        stateDataResult.MetaData = GetDefaultMetadata(json);
                        return;
                    }

                    // The three slot result strings are copied unchanged because
                    // AddActionResultBattery compares them with "OK".
                    BatteryData batteryData = new BatteryData();
                    batteryData.TestName = batteryMetaDataModel.TestName;
                    batteryData.DeviceCount = batteryMetaDataModel.DeviceCount;
                    batteryData.DevicesSupported = batteryMetaDataModel.DevicesSupported;
                    batteryData.IsTestPassed = batteryMetaDataModel.IsTestPassed;
                    batteryData.Primary_TestresultString = batteryMetaDataModel.Primary_TestresultString;
                    batteryData.Primary_Status = batteryMetaDataModel.Primary_Status;
                    batteryData.Second_TestresultString = batteryMetaDataModel.Second_TestresultString;
                    batteryData.Second_Status = batteryMetaDataModel.Second_Status;
                    batteryData.Third_TestresultString = batteryMetaDataModel.Third_TestresultString;
                    batteryData.Third_Status = batteryMetaDataModel.Third_Status;
                    stateDataResult.BatteryData = batteryData;
                }
                catch
                {
                    stateDataResult.MetaData = GetDefaultMetadata(json);
                }
            }
            else if (json.Contains("WelroLia.CpuStressResultMetaData"))
            {
                try
                {
                    CpuStressResultMetaDataModel cpuStressResultMetaDataModel = FromJson<CpuStressResultMetaDataModel>(json);
                    if (cpuStressResultMetaDataModel == null)
                    {
                        stateDataResult.MetaData = GetDefaultMetadata(json);
                        return;
                    }

                    // Only the test name, cancellation flag and tool error are kept from the CPU
                    // model.
                    CPUData stateDataCPU = new CPUData();
                    stateDataCPU.TestName = cpuStressResultMetaDataModel.TestName;
                    stateDataCPU.IsCancelled = cpuStressResultMetaDataModel.IsCancelled;
                    stateDataCPU.ToolError = cpuStressResultMetaDataModel.ToolError;
                    stateDataResult.CPUData = stateDataCPU;
                }
                catch
                {
                    stateDataResult.MetaData = GetDefaultMetadata(json);
                }
            }
            else if (json.Contains("WelroLia.CdmNetDiagMetadata"))
            {
                try
                {
                    CdmNetDiagMetadataModel cdmNetDiagMetadataModel = FromJson<CdmNetDiagMetadataModel>(json);
                    if (cdmNetDiagMetadataModel == null)
                    {
                        stateDataResult.MetaData = GetDefaultMetadata(json);
                        return;
                    }

                    NetData stateDataNet = new NetData();
                    stateDataNet.TestName = cdmNetDiagMetadataModel.TestName;
                    stateDataNet.IsCancelled = cdmNetDiagMetadataModel.IsCancelled;
                    stateDataNet.ToolError = cdmNetDiagMetadataModel.ToolError;
                    stateDataResult.NetData = stateDataNet;
                }
                catch
                {
                    stateDataResult.MetaData = GetDefaultMetadata(json);
                }
            }
            else if (json.Contains("WelroLia.DiskReadMetaData"))
            {
                try
                {
                    DiskReadMetaDataModel diskReadMetaDataModel = FromJson<DiskReadMetaDataModel>(json);
                    if (diskReadMetaDataModel == null)
                    {
                        stateDataResult.MetaData = GetDefaultMetadata(json);
                        return;
                    }

                    // Disk read keeps the same three fields as CPU, plus the drive index.
                    DiskReadData stateDataDiskRead = new DiskReadData();
                    stateDataDiskRead.TestName = diskReadMetaDataModel.TestName;
                    stateDataDiskRead.IsCancelled = diskReadMetaDataModel.IsCancelled;
                    stateDataDiskRead.ToolError = diskReadMetaDataModel.ToolError;
                    stateDataDiskRead.DriveIndex = diskReadMetaDataModel.DriveIndex;
                    stateDataResult.DiskReadData = stateDataDiskRead;
                }
                catch
                {
                    stateDataResult.MetaData = GetDefaultMetadata(json);
                }
            }
            else if (json.Contains("WelroLia.CdmVideoDiagMetadata"))
            {
                try
                {
                    CdmVideoDiagMetadataModel cdmVideoDiagMetadataModel = FromJson<CdmVideoDiagMetadataModel>(json);
                    if (cdmVideoDiagMetadataModel == null)
                    {
                        stateDataResult.MetaData = GetDefaultMetadata(json);
                        return;
                    }

                    CdmVideoDiagData stateDataCdmVideoDiag = new CdmVideoDiagData();
                    stateDataCdmVideoDiag.TestName = cdmVideoDiagMetadataModel.TestName;
                    stateDataCdmVideoDiag.IsCancelled = cdmVideoDiagMetadataModel.IsCancelled;
                    stateDataCdmVideoDiag.ToolError = cdmVideoDiagMetadataModel.ToolError;

                    stateDataResult.CdmVideoDiagData = stateDataCdmVideoDiag;
                }
                catch
                {
                    stateDataResult.MetaData = GetDefaultMetadata(json);
                }
            }
            else if (json.Contains("WelroLia.ACPowerResultMetadata"))
            {
                try
                {
                    ACPowerResultMetadataModel acPowerResultMetadataModel = FromJson<ACPowerResultMetadataModel>(json);
                    if (acPowerResultMetadataModel == null)
                    {
                        stateDataResult.MetaData = GetDefaultMetadata(json);
                        return;
                    }

                    // AcAdapterData is set even when ACPowerState is absent, so the AC handler is
                    // still chosen and falls back to "-" as the line name. The power state is
                    // copied field by field into a new object.
                    stateDataResult.AcAdapterData = new AcAdapterData();
                    stateDataResult.AcAdapterData.ACAdapterStatus = acPowerResultMetadataModel.ACAdapterStatus;
                    if (acPowerResultMetadataModel.ACPowerState != null)
                    {
                        stateDataResult.AcAdapterData.ACPowerState = new ACPowerEventArgsModel();
                        stateDataResult.AcAdapterData.ACPowerState.IsCancelled = acPowerResultMetadataModel.ACPowerState.IsCancelled;
                        stateDataResult.AcAdapterData.ACPowerState.IsConnected = acPowerResultMetadataModel.ACPowerState.IsConnected;
                        stateDataResult.AcAdapterData.ACPowerState.TriedAttempts = acPowerResultMetadataModel.ACPowerState.TriedAttempts;
                        stateDataResult.AcAdapterData.ACPowerState.MaximumAttempts = acPowerResultMetadataModel.ACPowerState.MaximumAttempts;
                    }
                }
                catch
                {
                    stateDataResult.MetaData = GetDefaultMetadata(json);
                }
            }
            else
            {
                // An unrecognized marker keeps the raw text in MetaData and sets no typed field.
                stateDataResult.MetaData = GetDefaultMetadata(json);
            }
        }

        /// <summary>
        /// Set default state data metadata from unknow result type
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private static string GetDefaultMetadata(string json)
        {
            // Caps the stored text at 4000 characters plus "...", so at most 4003. A
            // 5000-character string keeps its first 4000 characters.
            if (json.Length > 4000)
            {
                return json.Substring(0, 4000) + "...";
            }
            else
            {
                return json;
            }
        }

        /// <summary>
        /// Add action error results if specific tests fails to execute
        /// </summary>
        /// <param name="tests"></param>
        /// <param name="message"></param>
        /// <param name="applicableTests"></param>
        private static void LogStateDataError(IEnumerable<TestToRun> tests, string message, IEnumerable<TestToRun> applicableTests)
        {
            // The first pass adds one result line per test in the group, coded with the enum name
            // "Cancelled" and marked NotRun. Indexes count from 0 in group order, matching the
            // numbering from InitializeTests.
            int actionIdIndex = 0;
            foreach (TestToRun test in tests)
            {
                string toolName = GetToolName(uiLanguageFromThread, test);
                stateDataHandler.AddActionResult(actionIdIndex++, State.Cancelled.ToString(), toolName, StateData_ResultId.NotRun);
            }

            // The second pass posts each action. Verbose mode posts all results. Otherwise, a test
            // missing from a non-null applicable list fails as unknown, and every other case fails
            // as "Not run". The overall result is then posted as Fail with the caller's message.
            actionIdIndex = 0;
            foreach (TestToRun test in tests)
            {
                if (OcfCommandLine.VerboseMode)
                {
                    stateDataHandler.PostVerboseActionResults(actionIdIndex);
                }
                else if (applicableTests != null && applicableTests.FirstOrDefault(tid => tid.Id.ToString().ToLower() == test.Id.ToString().ToLower()) == null)
                {
                    // set action to fail if test is not applicable
                    stateDataHandler.PostCondensedActionResults(actionIdIndex, StateData_StatusResult.Fail, GetLocalizedString("UnknownDiagnostics", "Unknown or non-applicable diagnostics."));
                }
                else
                {
                    stateDataHandler.PostCondensedActionResults(actionIdIndex, StateData_StatusResult.Fail, GetLocalizedString("DiagnosticsNotRun", "Not run"));
                }

                actionIdIndex++;
            }

            stateDataHandler.PostOverallStatusResult(StateData_StatusResult.Fail, message);
        }

        private static void LogEventInformation(EventLoggerInstanceId instanceId, string message)
        {
            // A new logger is created on every call. The entry carries the fixed source, the
            // instance id as a number and the message, with the whole command line joined by
            // spaces as extra data.
            EventLogger logger = new EventLogger("HP Diagnostics");
            logger.Information(eventLoggerSource, (long)instanceId,
                message, string.Join(" ", Environment.GetCommandLineArgs()));
        }

        private static void LogEventWarning(EventLoggerInstanceId instanceId, string message)
        {
            // Writes the same arguments as LogEventInformation, at warning level.
            EventLogger logger = new EventLogger("HP Diagnostics");
            logger.Warning(eventLoggerSource, (long)instanceId,
                message, string.Join(" ", Environment.GetCommandLineArgs()));
        }

        private static void LogEventError(EventLoggerInstanceId instanceId, string message)
        {
            // Writes the same arguments as LogEventInformation, at error level.
            EventLogger logger = new EventLogger("HP Diagnostics");
            logger.Error(eventLoggerSource, (long)instanceId,
                message, string.Join(" ", Environment.GetCommandLineArgs()));
        }

        /// <summary>
        /// Represent tool session overall status result
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        private static StateData_StatusResult GetStateData_StatusResult(SessionModel session)
        {
            // A missing session, status or list gives CompletedWithErrors. The checks run in
            // order: all passed gives Success, any cancel or abort state gives CancelledByUser
            // even when others failed, any failure gives Fail, and anything else gives
            // CompletedWithErrors. Passed, Failed and Cancelled together give CancelledByUser. An
            // empty list gives Success, since All is true on an empty sequence.
            List<ToolStatus> toolStatuses = session?.Status?.Statuses;
            if (toolStatuses == null)
            {
                return StateData_StatusResult.CompletedWithErrors;
            }

            if (toolStatuses.All(s => s.State == State.ExecutionPassed))
            {
                return StateData_StatusResult.Success;
            }
            else if (toolStatuses.Any(s => s.State == State.Cancelled || s.State == State.Cancelling || s.State == State.Aborted || s.State == State.Aborting))
            {
                return StateData_StatusResult.CancelledByUser;
            }
            else if (toolStatuses.Any(s => s.State == State.ExecutionFailed))
            {
                return StateData_StatusResult.Fail;
            }
            else
            {
                return StateData_StatusResult.CompletedWithErrors;
            }
        }

        /// <summary>
        /// Represent tool overall status result
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static StateData_StatusResult GetStateData_StatusResult(ToolStatus s)
        {
            // Applies the same precedence as the session overload to a single tool's State. A null
            // status gives CompletedWithErrors.
            if (s == null)
            {
                return StateData_StatusResult.CompletedWithErrors;
            }

            if (s.State == State.ExecutionPassed)
            {
                return StateData_StatusResult.Success;
            }
            else if (s.State == State.Cancelled || s.State == State.Cancelling || s.State == State.Aborted || s.State == State.Aborting)
            {
                return StateData_StatusResult.CancelledByUser;
            }
            else if (s.State == State.ExecutionFailed)
            {
                return StateData_StatusResult.Fail;
            }
            else
            {
                return StateData_StatusResult.CompletedWithErrors;
            }
        }

        /// <summary>
        /// Represent tool result id
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static StateData_ResultId GetStateData_ResultId(ToolStatus s)
        {
            // Passed maps to NoIssuesFound, cancel or abort states to NotRun, and failed to
            // Detected. Any other state, such as one still Running, maps to NotDetected. A null
            // status gives NotRun.
            if (s == null)
            {
                return StateData_ResultId.NotRun;
            }

            if (s.State == State.ExecutionPassed)
            {
                return StateData_ResultId.NoIssuesFound;
            }
            else if (s.State == State.Cancelled || s.State == State.Cancelling || s.State == State.Aborted || s.State == State.Aborting)
            {
                return StateData_ResultId.NotRun;
            }
            else if (s.State == State.ExecutionFailed)
            {
                return StateData_ResultId.Detected;
            }
            else
            {
                return StateData_ResultId.NotDetected;
            }
        }

        /// <summary>
        /// Wait until SureCheck web server is available
        /// </summary>
        /// <returns></returns>
        private static bool WaitForWebServerToBeReady()
        {
            // Readiness means that one Get call returned a non-null reply.
            return (SessionsClient.Get() != null);
        }

        /// <summary>
        /// Check if font is installed
        /// </summary>
        /// <param name="fontName"></param>
        /// <returns></returns>
        private static bool FontIsInstalled(string fontName)
        {
            // When the requested family is missing, System.Drawing substitutes another family, so
            // the created font's Name differs. The case-insensitive comparison detects that.
            using (Font testFont = new Font(fontName, 8))
            {
                return string.Compare(fontName, testFont.Name, StringComparison.InvariantCultureIgnoreCase) == 0;
            }
        }

        /// <summary>
        /// Get the tests that are most likely to succeed if they are run
        /// </summary>
        /// <param name="testsToExecute"></param>
        /// <returns></returns>
        private static IEnumerable<TestToRun> GetApplicableTests(IEnumerable<TestToRun> testsToExecute)
        {
            // The iterator is lazy: the supported ids are fetched when enumeration starts, and
            // each test is yielded or logged as it is reached.
            IEnumerable<string> supportedTestIds = GetSupportedTestIds();

            foreach (TestToRun ttx in testsToExecute)
            {
                // Ids are compared as lowercase strings against the Guid's default hyphenated
                // format, so a supported id written with braces or without hyphens would not
                // match.
                if (supportedTestIds.FirstOrDefault(tid => tid.ToLower() == ttx.Id.ToString().ToLower()) != null)
                {
                    yield return ttx;
                }
                else
                {
                    // The event-log entry names the test by Name, or by its Id when Name is empty.
                    string name = string.IsNullOrEmpty(ttx.Name) ? ttx.Id.ToString() : ttx.Name;
                    LogEventInformation(EventLoggerInstanceId.UnknownTest, string.Format("Cannot execute non-applicable diagnostics {0}", name));
                }
            }
        }

        /// <summary>
        /// Get a list of tests that can be run
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<string> GetSupportedTestIds()
        {
            return FrameworkClient.GetSupportedTests();
        }

        /// <summary>
        /// Gets the UI language from the current UI culture.
        /// </summary>
        /// <returns></returns>
        private static string UILanguageFromThread()
        {
            // Every value returned has the five-character "xx-XX" form, which the languageCode and
            // countryCode initializers rely on when they cut characters 0-1 and 3-4. The invariant
            // culture's empty name gives "en-US". Only the first two letters pick the case, so
            // "de-at" gives "de-DE" and any unlisted language gives "en-US".
            string uiLanguageName = CultureInfo.CurrentUICulture.Name.ToLower();
            if (String.IsNullOrEmpty(uiLanguageName)) return "en-US";
            switch (uiLanguageName.Substring(0, 2))
            {
                case "ar": return "ar-SA";
                case "bg": return "bg-BG";
                case "ca": return "es-ES"; // Does not exist in OCF, fall back to spanish
                case "gl": return "es-ES"; // Does not exist in OCF, fall back to spanish
                case "eu": return "es-ES"; // Does not exist in OCF, fall back to spanish
                // Only an exact "pt-br" gives pt-BR. "pt" alone or "pt-ao" gives pt-PT.
                case "pt": return ((uiLanguageName == "pt-br") ? "pt-BR" : "pt-PT");
                case "cs": return "cs-CZ";
                case "da": return "da-DK";
                case "et": return "et-EE";
                case "nl": return "nl-NL";
                case "en": return "en-US";
                case "fi": return "fi-FI";
                case "fr": return "fr-FR";
                case "de": return "de-DE";
                case "el": return "el-GR";
                case "he": return "he-IL";
                case "hr": return "hr-HR";
                case "hu": return "hu-HU";
                case "it": return "it-IT";
                case "ja": return "ja-JP";
                case "ko": return "ko-KR";
                case "lt": return "lt-LT";
                case "lv": return "lv-LV";
                case "nb": return "nb-NO";
                case "no": return "nb-NO";
                case "nn": return "nb-NO";
                case "pl": return "pl-PL";
                case "ro": return "ro-RO";
                case "ru": return "ru-RU";
                case "sk": return "sk-SK";
                case "sl": return "sl-SI";
                case "sr": return "sr-BA";
                // Only an exact "zh-tw" gives zh-TW. "zh-hant-tw" or "zh-hk" gives zh-CN.
                case "zh": return ((uiLanguageName == "zh-tw") ? "zh-TW" : "zh-CN");
                case "es": return "es-ES";
                case "sv": return "sv-SE";
                case "th": return "th-TH";
                case "tr": return "tr-TR";
                case "uk": return "uk-UA";

                default:
                    return "en-US";
            }

        }

        /// <summary>
        /// The localizer comes from Director.Instance when the type is initialized. A null
        /// localizer or a lookup that throws returns the English default, while a lookup that
        /// returns null without throwing passes that null on.
        /// </summary>
        private static string GetLocalizedString(string key, string defaultValue)
        {
            try
            {
                if (localizer == null)
                {
                    return defaultValue;
                }

                return localizer.GetLocalizedString(key);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The key is the full culture string, such as "ja-JP". A null dictionary or a missing key
        /// falls back to the test's Name.
        /// </summary>
        private static string GetToolName(string key, TestToRun test)
        {
            if (test.dictionary == null)
            {
                return test.Name;
            }

            if (test.dictionary.ContainsKey(key))
            {
                return test.dictionary[key];
            }
            else
            {
                return test.Name;
            }
        }

        /// <summary>
        /// Uses Newtonsoft.Json default settings. The JSON literal null yields null, and malformed
        /// text throws, which the callers in ParseRecordMetadata catch.
        /// </summary>
        private static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        #endregion Private Methods
    }
}
