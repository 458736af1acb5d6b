/*
 * Queues diagnostic sessions and runs them one at a time on a background loop that polls once a
 * second. Sessions are kept oldest first in a list capped at ten, which is seeded at construction
 * from results earlier written to the Windows event log; a null Status marks a session as still
 * queued. For each queued session the loop waits for the tool framework to go idle, clears staging
 * and then stages the session's tests, executes it, and copies framework status onto the session
 * until it stops. Each finished session is then written as JSON to the event log, which is the
 * source the next restore reads. The loop does nothing until Framework is assigned.
 */
namespace SureCheck.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.Eventing.Reader;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using SureCheck.Models;
    using ToolFrameworkPackage;

    internal class SessionRunner : IDisposable
    {
        public IToolFramework Framework { get; set; }

        /// <summary>
        /// Stops the background loop and every polling wait inside it; only Dispose cancels it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Oldest first, and every access goes through lock (sessions). RestoreSessions fills it
        /// while the runner is built, before the constructor body starts the loop.
        /// </summary>
        private IList<SessionModel> sessions { get; } = RestoreSessions().ToList();
        /// <summary>
        /// The session the framework is executing now, or null. CancelSession and the status loop
        /// compare against it by reference.
        /// </summary>
        private SessionModel runningSession = null;
        private const int maxNumberOfSessions = 10;
        /// <summary>
        /// Assigned to a session as soon as the loop picks it, so its Status is no longer null and
        /// the loop does not pick it again. Polling replaces it once the framework returns a
        /// non-null status.
        /// </summary>
        private Status StatusExecuting = new Status()
        {
            Cancelling = false,
            Executing = true,
            PercentComplete = 0,
            RemainingTime = 0
        };

        public SessionRunner()
        {
            // Runs the loop on the thread pool, so the constructor returns at once.
            Task.Run(async () => await RunSessionsAsync(), cancellationTokenSource.Token);
        }

        private async Task RunSessionsAsync()
        {
            while (!cancellationTokenSource.Token.IsCancellationRequested)
            {
                // Framework is assigned from outside after construction, so the loop idles until
                // then.
                if (Framework == null)
                {
                    await Task.Delay(1000);
                    continue;
                }

                SessionModel session;
                lock (sessions)
                {
                    // The first queued session is the oldest one, because the list is kept oldest
                    // first.
                    session = sessions.FirstOrDefault(s => s.Status == null);
                }
                if (session == null)
                {
                    await Task.Delay(1000);
                    continue;
                }

                session.Status = StatusExecuting;

                // Waits for any earlier run that the framework is still executing or cancelling
                // before staging changes.
                await WaitWhileTestsAreExecutingAsync();
                // Clears staging and instances left by an earlier run, so only this session's
                // tests end up staged.
                UnstageAll();
                StageSession(session);
                // Set before Execute, so a cancel request that arrives during the run reaches
                // Framework.Cancel.
                runningSession = session;
                // The start-up grace period counts from here, not from when the session was queued.
                session.StartTime = DateTime.Now;
                Framework.Execute(session.SessionData);
                await UpdateStatusWhileSessionIsExecutingAsync(session);
                runningSession = null;
                // Unstages again so no tests stay staged between runs. The log entry written next
                // is what RestoreSessions reads when a runner is built.
                UnstageAll();
                EventLogSession(session);
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// A copy taken under the lock, so callers can enumerate it while sessions are added.
        /// </summary>
        public IEnumerable<SessionModel> Sessions
        {
            get
            {
                lock (sessions)
                {
                    return sessions.ToList();
                }
            }
        }

        public SessionModel GetSession(string id)
        {
            lock (sessions)
            {
                return sessions.FirstOrDefault(s => s.Id == id);
            }
        }

        /// <summary>
        /// Only the running session can be cancelled; for a queued or finished one nothing happens.
        /// The status loop ends the session once the framework reports Executing as false.
        /// </summary>
        public void CancelSession(SessionModel session)
        {
            if (session == runningSession)
            {
                Framework.Cancel();
            }
        }

        /// <summary>
        /// Drops the oldest entries until there is room, so at most ten are kept. Example: with ten
        /// held, index 0 is removed, leaving nine, and the new session brings the count back to
        /// ten.
        /// </summary>
        public void AddSession(SessionModel session)
        {
            lock (sessions)
            {
                while (sessions.Count() >= maxNumberOfSessions)
                {
                    sessions.RemoveAt(0);
                }

                sessions.Add(session);
            }
        }

        public void Dispose()
        {
            cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Returns true only when every requested Id matches a supported tool, and an empty list
        /// gives true. The supported tools are enumerated again for each test.
        /// </summary>
        public bool TestsAreSupported(IEnumerable<ToolStatus> testsToExecute)
        {
            IEnumerable<ITool> supportedTools = GetSupportedTools();

            foreach (ToolStatus test in testsToExecute)
            {
                if (supportedTools.FirstOrDefault(st => st.Id == test.Id) == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Stages each test by Id. Its instances are URL-decoded and assigned one after another to
        /// the tool's Instance, so the tool keeps the last one. A test whose tool is not found is
        /// staged without an instance.
        /// </summary>
        private void StageSession(SessionModel session)
        {
            foreach (ToolStatus testToExecute in session.Tests)
            {
                Framework.Stage(testToExecute.Id);
                if (testToExecute.Instances != null)
                {
                    ITool tool = Framework.Tool(testToExecute.Id);
                    if (tool != null)
                    {
                        foreach (string instance in testToExecute.Instances)
                        {
                            tool.Instance = System.Web.HttpUtility.UrlDecode(instance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unstages every tool the framework reports a status for and clears its Instance, whether
        /// or not that tool was staged.
        /// </summary>
        private void UnstageAll()
        {
            foreach (ToolStatus testToUnstage in Framework.GetToolStatus())
            {
                Framework.UnStage(testToUnstage.Id);
                ITool tool = Framework.Tool(testToUnstage.Id);
                if (tool != null)
                {
                    tool.Instance = null;
                }
            }
        }

        /// <summary>
        /// Copies framework status onto the session once a second. It stops when another session
        /// becomes the running one, when the loop is cancelled, or when a non-null status shows the
        /// session is no longer executing.
        /// </summary>
        private async Task UpdateStatusWhileSessionIsExecutingAsync(SessionModel session)
        {
            while (!cancellationTokenSource.Token.IsCancellationRequested)
            {
                if (runningSession != session)
                {
                    return;
                }

                Status status = Framework.GetStatus();
                // A null status keeps the previous value on the session, and polling goes on.
                if (status != null)
                {
                    session.Status = status;
                }
                if (status != null && !SessionIsExecuting(status, session))
                {
                    return;
                }

                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Polls once a second until the framework is idle, as TestsAreExecuting judges it, or
        /// until the loop is cancelled.
        /// </summary>
        private async Task WaitWhileTestsAreExecutingAsync()
        {
            while (!cancellationTokenSource.Token.IsCancellationRequested)
            {
                if (!TestsAreExecuting(Framework.GetStatus()))
                {
                    return;
                }

                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// The status Timestamp is read as ticks. Within five seconds of StartTime the session
        /// counts as executing whatever the status says. Example: a start of 10:00:00 and a
        /// timestamp of 10:00:03 give 3 seconds, so it is still executing; 10:00:07 gives 7, so
        /// Executing decides. A timestamp before the start gives a negative difference and also
        /// counts as executing.
        /// </summary>
        static private bool SessionIsExecuting(Status status, SessionModel session)
        {
            if ((new DateTime(status.Timestamp) - session.StartTime).TotalSeconds < 5)
            {
                return true;
            }

            return status.Executing;
        }

        static private bool TestsAreExecuting(Status status)
        {
            // Cancelling counts as busy so a new session does not start while the old one winds
            // down. A null status counts as idle.
            return status != null && (status.Executing || status.Cancelling);
        }

        /// <summary>
        /// Writes the finished session as JSON under provider Session with ID 133, the same pair
        /// RestoreSessions queries. A failure is logged as an error with the exception message and
        /// is not rethrown.
        /// </summary>
        static private void EventLogSession(SessionModel session)
        {
            try
            {
                var eventLogger = new EventLogger("IXVEVO Diagnostics");

                eventLogger.Information(
                    "Session",
                    133,
                    "Session Test Results",
                    session.AsJson());
            }
            catch (Exception e)
            {
                var eventLogger = new EventLogger("IXVEVO Diagnostics");

                eventLogger.Error(
                    "Sessions Controler",
                    132,
                    e.Message);
            }
        }

        static private IEnumerable<SessionModel> RestoreSessions()
        {
            try
            {
                // Reads newest first, then reverses so the list is oldest first, matching
                // AddSession's order. Records that hold no session are left out, and each record
                // is disposed once read. Any failure yields an empty list.
                return GetEventRecords("IXVEVO Diagnostics", "*[System/Provider[@Name='Session']][System/EventID=133]", maxNumberOfSessions).Select(r => { using (r) return GetSession(r); }).Where(s => s != null).Reverse().ToList();
            }
            catch (Exception e)
            {
                // The error is logged and not thrown, because this runs from a field initializer
                // while the runner is being built.
                var eventLogger = new EventLogger("IXVEVO Diagnostics");

                eventLogger.Error(
                    "Sessions Controler",
                    130,
                    e.Message);

                return Enumerable.Empty<SessionModel>();
            }
        }

        static private SessionModel GetSession(EventRecord eventRecord)
        {
            // Records without a second property map to null; RestoreSessions drops them.
            if (eventRecord == null || eventRecord.Properties.Count < 2)
            {
                return null;
            }

            return (eventRecord.Properties[1].Value as string).FromJson<SessionModel>();
        }
        /// <summary>
        /// Yields at most count records, newest first because ReverseDirection is set. It is lazy:
        /// the reader opens on the first enumeration and is disposed when enumeration ends.
        /// </summary>
        static private IEnumerable<EventRecord> GetEventRecords(string logName, string query, int count)
        {
            var queryObject = new EventLogQuery(logName, PathType.LogName, query) { ReverseDirection = true };

            using (EventLogReader reader = new EventLogReader(queryObject))
            {
                EventRecord eventRecord;
                // The count is checked before ReadEvent, so no record past it is read.
                while (count-- > 0 && (eventRecord = reader.ReadEvent()) != null)
                {
                    yield return eventRecord;
                }
            }
        }

        /// <summary>
        /// Yields only tools whose ExPreInstall returns true. It is lazy, so the tool groups are
        /// read again on each enumeration.
        /// </summary>
        private IEnumerable<ITool> GetSupportedTools()
        {
            // Before the tools are loaded there are no groups, so nothing is supported.
            foreach (IToolGroup group in Framework.Director.ToolGroups() ?? Enumerable.Empty<IToolGroup>())
            {
                foreach (ITool tool in group.Tools.Where(t => t.ExPreInstall()))
                {
                    yield return tool;
                }
            }
        }
    }
}
