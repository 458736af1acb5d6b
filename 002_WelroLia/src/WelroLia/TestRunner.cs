/*
 * Runs groups of diagnostics chosen by command-line switches through a local sessions service, and
 * blocks until each group finishes. The public RunTests first runs any IDs given with the
 * run-tests switch, then checks each preset switch in a fixed order and runs the matching group.
 * Every group becomes its own session, and the sessions run one after another. For each group, the
 * private RunTests checks that the service answers, filters the group against the IDs the
 * framework reports as supported, posts a session, and polls its status once a second until it is
 * no longer executing. Failures and skipped tests go to an event log with the full command line
 * attached.
 */
namespace WelroLia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using SureCheck.WcfService;
    using ToolFrameworkPackage;

    /// <summary>
    /// Runs diagnostics
    /// />/// </summary>
    public class TestRunner
    {
        /// <summary>
        /// The event logger source
        /// />/// </summary>
        private static string eventLoggerSource = "TestRunner";

        /// <summary>
        /// The fast system tests
        /// />/// </summary>
        private static IEnumerable<ToolStatus> fastSystemTests = new ToolStatus[]
        {
            new ToolStatus(){ Name = "Short Drive Self-Test", Id = new System.Guid("53a826d5-9440-4b66-8cab-bf8a44956a7e") },
            new ToolStatus(){ Name = "IRQ Test", Id = new System.Guid("4e9e1ce2-4e01-4cf0-bb65-5ccd4b82edc3") },
            new ToolStatus(){ Name = "ROM Test", Id = new System.Guid("3006e6d6-5ab9-414c-a53b-86e19e9ff4fd") },
            new ToolStatus(){ Name = "Fast CPU Stress Test", Id = new System.Guid("bc48b07e-3dff-4256-9fbc-8a4e74bd503c") }
        };

        /// <summary>
        /// The FST
        /// />/// </summary>
        private static IEnumerable<ToolStatus> fst = new ToolStatus[]
        {
            new ToolStatus(){ Name = "Short Drive Self-Test", Id = new System.Guid("53a826d5-9440-4b66-8cab-bf8a44956a7e") },
            new ToolStatus(){ Name = "Disk Read Verify", Id = new System.Guid("9f8e8ee1-02f7-414f-87e0-24fc8798e6b7") },
            new ToolStatus(){ Name = "Video Memory Fast Check", Id = new System.Guid("0699814c-9c5f-46ad-8c9d-a1c61a163f2b") },
            new ToolStatus(){ Name = "Fast CPU Stress Test", Id = new System.Guid("bc48b07e-3dff-4256-9fbc-8a4e74bd503c") }
        };

        /// <summary>
        /// The XST
        /// />/// </summary>
        private static IEnumerable<ToolStatus> xst = new ToolStatus[]
        {
            new ToolStatus(){ Name = "Long Drive Self-Test", Id = new System.Guid("50d4829e-e790-45af-a721-c944b7126928") },
            new ToolStatus(){ Name = "Disk Read Verify", Id = new System.Guid("9f8e8ee1-02f7-414f-87e0-24fc8798e6b7") },
            new ToolStatus(){ Name = "Video Extended Memory Check", Id = new System.Guid("1b7b1766-3013-4c99-90c5-6ad8234988c8") },
            new ToolStatus(){ Name = "CPU Stress Test", Id = new System.Guid("855caf66-b69f-46e8-b9d1-4c1582494d19") }
        };

        /// <summary>
        /// The battery tests
        /// />/// </summary>
        private static IEnumerable<ToolStatus> batteryTests = new ToolStatus[]
        {
            new ToolStatus() { Name = "Battery Check", Id = new Guid("a088469f-b159-4d7e-b4f9-0f1ed77a95af") }
        };

        /// <summary>
        /// The Dst tests
        /// />/// </summary>
        private static IEnumerable<ToolStatus> dstTests = new ToolStatus[]
        {
            new ToolStatus() { Name = "Short Drive Self-Test", Id = new Guid("53a826d5-9440-4b66-8cab-bf8a44956a7e") }
        };

        /// <summary>
        /// The monitor tests
        /// />/// </summary>
        private static IEnumerable<ToolStatus> monitorTests = new ToolStatus[]
        {
            new ToolStatus() { Name = "Smart Check Test", Id = new Guid("94b6e0d7-9193-4478-95ee-63c68953e262") },
            new ToolStatus() { Name = "Battery Status Test", Id = new Guid("b088469f-b159-4d7e-b4f9-0f1ed77a95aa") }
        };

        /// <summary>
        /// The smart check tests
        /// />/// </summary>
        private static IEnumerable<ToolStatus> smartCheckTests = new ToolStatus[]
        {
            new ToolStatus() { Name = "Smart Check Test", Id = new Guid("94b6e0d7-9193-4478-95ee-63c68953e262") }
        };

        /// <summary>
        /// The battery status tests
        /// />/// </summary>
        private static IEnumerable<ToolStatus> batteryStatusTests = new ToolStatus[]
        {
            new ToolStatus() { Name = "Battery Status Test", Id = new Guid("b088469f-b159-4d7e-b4f9-0f1ed77a95aa") }
        };

        /// <summary>
        /// Runs the tests.
        /// />/// </summary>
        public static void RunTests()
        {
            // Parsing is deferred. A malformed first ID throws here at Any(), and a malformed
            // later ID throws when the list is filtered inside RunTests.
            var toolIds = TestRunner.ParseTestIds(CommandLine.RunTests);
            if (toolIds.Any())
            {
                TestRunner.RunTests(toolIds);
            }

            // The switches are not exclusive: each true one starts another session after the
            // previous one ends. The same test can therefore run twice; for example, ShortDst and
            // FST both contain the short drive self-test ID.
            if (CommandLine.FastSystemTests)
            {
                // Preset groups carry display names as well as IDs, and the names are used only in
                // the skipped-test log message.
                TestRunner.RunTests(TestRunner.fastSystemTests);
            }

            if (CommandLine.BatteryTest)
            {
                TestRunner.RunTests(TestRunner.batteryTests);
            }

            if (CommandLine.ShortDst)
            {
                TestRunner.RunTests(TestRunner.dstTests);
            }

            if (CommandLine.FST)
            {
                TestRunner.RunTests(TestRunner.fst);
            }

            if (CommandLine.XST)
            {
                TestRunner.RunTests(TestRunner.xst);
            }

            if (CommandLine.MonitorTests)
            {
                TestRunner.RunTests(monitorTests);
            }

            if(CommandLine.BatteryStatusTest)
            {
                TestRunner.RunTests(batteryStatusTests);
            }

            if (CommandLine.SmartCheckTest)
            {
                TestRunner.RunTests(smartCheckTests);
            }
        }

        /// <summary>
        /// Runs the tests.
        /// />/// </summary>
        /// <param name="tests">The tests.</param>
        private static void RunTests(IEnumerable<ToolStatus> tests)
        {
            // The readiness check makes one request and does not retry. A null reply ends this
            // group with an error event, and the caller goes on to the next switch.
            if (!WaitForWebServerToBeReady())
            {
                LogEventError(EventLoggerInstanceId.WebServerTimeout, "Web server timeout");
                return;
            }

            // ToList runs the lazy filter exactly once, so its skipped-test log entries are
            // written once. Enumerating the iterator again for the count and the post would repeat
            // both the supported-ID lookup and the logging.
            var testsToRun = GetApplicableTests(tests).ToList();
            if (testsToRun.Count() == 0)
            {
                LogEventInformation(EventLoggerInstanceId.UnknownTest, "No applicable diagnostics to run");
                return; 
            }

            // A null session means the post was not accepted, so the group is abandoned with an
            // error event.
            var session = SessionsClient.Post(testsToRun, CommandLine.SessionID, CommandLine.LaunchPoint);
            if (session == null)
            {
                LogEventError(EventLoggerInstanceId.CannotExecuteTest, "Failed to execute diagnostics");
                return;
            }

            // Blocks the calling thread and polls the session URL once per second. The loop ends
            // only when a status comes back with Executing false, because a missing session or
            // status counts as still running.
            while (TestsAreExecuting(session.Url))
            {
                Task.Delay(1000).Wait();
            }
        }

        /// <summary>
        /// Logs the event error.
        /// />/// </summary>
        /// <param name="instanceId">The instance id.</param>
        /// <param name="message">The message.</param>
        private static void LogEventError(EventLoggerInstanceId instanceId, string message)
        {
            // Each call opens a new logger and passes the message followed by the whole command
            // line as insertion strings, with the instance ID cast to long as the event ID.
            var logger = new EventLogger("HP Diagnostics");
            logger.Error(eventLoggerSource, (long)instanceId, new[] { message, string.Join(" ", Environment.GetCommandLineArgs()) });
        }

        /// <summary>
        /// Logs the event warning.
        /// />/// </summary>
        /// <param name="instanceId">The instance id.</param>
        /// <param name="message">The message.</param>
        private static void LogEventWarning(EventLoggerInstanceId instanceId, string message)
        {
            var logger = new EventLogger("HP Diagnostics");
            logger.Warning(eventLoggerSource, (long)instanceId, new[] { message, string.Join(" ", Environment.GetCommandLineArgs()) });
        }

        /// <summary>
        /// Logs the event information.
        /// />/// </summary>
        /// <param name="instanceId">The instance id.</param>
        /// <param name="message">The message.</param>
        private static void LogEventInformation(EventLoggerInstanceId instanceId, string message)
        {
            var logger = new EventLogger("HP Diagnostics");
            logger.Information(eventLoggerSource, (long)instanceId, new[] { message, string.Join(" ", Environment.GetCommandLineArgs()) });
        }

        /// <summary>
        /// Checks whether the WCF Web/Sessions Service is up
        /// />/// </summary>
        /// <returns>If the service is booted up will return true, or false if there is no service booted up</returns>
        private static bool WaitForWebServerToBeReady()
        {
            // Any non-null reply from the parameterless sessions request counts as ready.
            return SessionsClient.Get() != null;
        }

        /// <summary>
        /// Returns true while any of the tests are executing
        /// />/// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>true while any of the tests are executing</returns>
        private static bool TestsAreExecuting(string url)
        {
            // The null-conditional leaves status null when either the session or its Status is
            // null. That case returns true, so polling continues.
            var session = SessionsClient.Get(url);
            var status = session?.Status;
            if (status == null)
            {
                return true;
            }

            return status.Executing;
        }

        /// <summary>
        /// Parses the test ids.
        /// />/// </summary>
        /// <param name="commaSeparatedIds">Comma Seperated Ids - these are the Tool ID's that are being provided by the command line /runtest switch</param>
        /// <returns>Returns Tool Statuses from the Id's that we received on the CommandLine</returns>
        private static IEnumerable<ToolStatus> ParseTestIds(string commaSeparatedIds)
        {
            // Null or empty text means no IDs were given, and an empty sequence keeps RunTests
            // from starting a session for this switch.
            if (string.IsNullOrEmpty(commaSeparatedIds))
            {
                return Enumerable.Empty<ToolStatus>();
            }

            // Empty entries from a doubled or trailing comma are dropped; an id that is not a GUID
            // still makes new Guid throw FormatException. Only Id is set, so a skipped test from
            // this list is logged by its ID.
            return commaSeparatedIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select((t) =>
            {
                return new ToolStatus() { Id = new System.Guid(t) };
            });
        }

        /// <summary>
        /// Takes in a list of tests we are looking to execute and filters them through the applicable tests that can be executed on this platform and returns that list.
        /// />/// </summary>
        /// <param name="testsToExecute">The tests to execute.</param>
        /// <returns>The applicable tests that can be executed</returns>
        private static IEnumerable<ToolStatus> GetApplicableTests(IEnumerable<ToolStatus> testsToExecute)
        {
            // Iterator bodies run lazily, so this list is fetched once, when enumeration starts.
            // Each requested test is then matched against it.
            var supportedTestIds = GetSupportedTestIds();
            foreach (var ttx in testsToExecute)
            {
                // Both sides are lowercased, so supported IDs match in either case. The requested
                // order is kept, and duplicates are not removed.
                if (supportedTestIds.FirstOrDefault(tid => tid.ToLower() == ttx.Id.ToString().ToLower()) != null)
                {
                    yield return ttx;
                }
                else
                {
                    // Preset tests supply a Name for the log line. Parsed command-line IDs have
                    // none, so their ID text is used instead.
                    var name = string.IsNullOrEmpty(ttx.Name) ? ttx.Id.ToString() : ttx.Name;
                    LogEventInformation(EventLoggerInstanceId.UnknownTest, string.Format("Cannot execute non-applicable diagnostics {0}", name));
                }
            }
        }

        /// <summary>
        /// Gets the supported test ids.
        /// />/// </summary>
        /// <returns>Returns a collection of supported tests based on the platform and OS the tool is executing on</returns>
        private static IEnumerable<string> GetSupportedTestIds()
        {
            return FrameworkClient.GetSupportedTests();
        }
    }
}
