/*
 * Stand-in for the state data client library, which reports a diagnostics session (its actions,
 * their progress and results) to a remote state data service. This stand-in keeps the session in
 * memory and, when state data is enabled, appends every post as one JSON line to the file named by
 * OCF_STATEDATA_LOG (default: statedata.log in the temp folder) instead of sending it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace HP.OCF.StateData
{
    public enum StateData_ActionType { Default }

    public enum StateData_ActionStatus { Running, Completed }

    public enum StateData_StatusResult { Success, Fail, CancelledByUser, CompletedWithErrors }

    public enum StateData_ResultId { NotRun, NoIssuesFound, Detected, NotDetected }

    public class StateDataHandler
    {
        private class ActionEntry
        {
            public int Index { get; set; }
            public string Name { get; set; }
            public StateData_ActionType Type { get; set; }
            public List<object> Results { get; } = new List<object>();
        }

        private readonly Dictionary<int, ActionEntry> actions = new Dictionary<int, ActionEntry>();
        private readonly string sessionId, source, country, language, version, context;
        private readonly bool enableStateData, verbose;

        public StateDataHandler(string sessionId, bool enableStateData, bool verbose, string source,
            string country, string language, string version, string context)
        {
            this.sessionId = sessionId;
            this.enableStateData = enableStateData;
            this.verbose = verbose;
            this.source = source;
            this.country = country;
            this.language = language;
            this.version = version;
            this.context = context;
        }

        public bool ShowAgreementDialog(string applicationName)
        {
            return MessageBox.Show($"Allow {applicationName} to run diagnostics on this computer?", applicationName,
                MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        public void PostInitialStateData()
        {
            Post("Initial", new { source, country, language, version, context, verbose });
        }

        public void AddAction(int index, string name, StateData_ActionType type)
        {
            actions[index] = new ActionEntry { Index = index, Name = name, Type = type };
        }

        public void PostUpdateActionStatus(int index, StateData_ActionStatus status, string message,
            int actionPercent, int overallPercent)
        {
            Post("ActionStatus", new { index, status = status.ToString(), message, actionPercent, overallPercent });
        }

        public void AddActionResult(int index, string code, string name, StateData_ResultId resultId)
        {
            if (!actions.TryGetValue(index, out var action))
            {
                actions[index] = action = new ActionEntry { Index = index };
            }
            action.Results.Add(new { code, name, resultId = resultId.ToString() });
        }

        public void PostVerboseActionResults(int index)
        {
            actions.TryGetValue(index, out var action);
            Post("VerboseActionResults", action);
        }

        public void PostCondensedActionResults(int index, StateData_StatusResult result, string message = null)
        {
            Post("CondensedActionResults", new { index, result = result.ToString(), message });
        }

        public void PostOverallStatusResult(StateData_StatusResult result, string message = null)
        {
            Post("OverallStatusResult", new { result = result.ToString(), message });
        }

        private void Post(string kind, object data)
        {
            if (!enableStateData)
            {
                return;
            }
            var path = Environment.GetEnvironmentVariable("OCF_STATEDATA_LOG")
                ?? Path.Combine(Path.GetTempPath(), "statedata.log");
            File.AppendAllText(path, JsonConvert.SerializeObject(new { sessionId, kind, data }) + Environment.NewLine);
        }
    }
}
