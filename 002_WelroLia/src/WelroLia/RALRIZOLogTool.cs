/*
 * The repair log tools that Director registers for discovery. RALRIZOLogTool opens the manual fix
 * form over the table it keeps, and the form leaves the saved row in that table;
 * ClearRALRIZOLogTool empties the table again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ToolFrameworkPackage;

namespace WelroLia
{
    public class RALRIZOLogTool : ITool, ILoadableTool
    {
        public static DataTable Log { get; } = CreateTable();

        private static DataTable CreateTable()
        {
            var table = new DataTable("RALRIZOLog");
            foreach (var column in new[] { "Date", "Time", "Company", "Description", "Error", "SKN", "Code", "ArrivalDate", "ArrivalTime", "MALLoan" })
            {
                table.Columns.Add(column);
            }
            return table;
        }

        public virtual Guid Id => new Guid("5D0C3B8E-6F3A-4E0B-9C57-2A1F8E4D7B61");
        public virtual string ToolName => "Manual Fix Log";
        public string ToolVersion => "1.0.0";
        public string Description => ToolName;
        public string Instructions => string.Empty;
        public string AdditionalInfo => string.Empty;
        public string GuiHtml => string.Empty;
        public string GuiJavascript => string.Empty;
        public IEnumerable<string> Instances => new[] { "0" };
        public string Instance { get; set; } = "0";
        public string ItemType => "RepairLog";

        public bool ExPreInstall() => true;

        public void ReceiveTestEvent(string data) { }

        protected virtual void Run()
        {
            using (var form = new frmRALRIZOLog(Log))
            {
                form.ShowDialog();
            }
        }

        public ITestResult Execute(ToolExecutionContext context)
        {
            var start = DateTime.Now;
            Run();
            context.ReportProgress(100);
            return new TestResult
            {
                Id = Id, ToolName = ToolName, ToolVersion = ToolVersion, Instance = Instance, StartTime = start,
                EndTime = DateTime.Now, ExecutionState = State.ExecutionPassed, MetaData = new ToolMetaData(),
                LogData = string.Join(Environment.NewLine, Log.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)))
            };
        }
    }

    public class ClearRALRIZOLogTool : RALRIZOLogTool
    {
        public override Guid Id => new Guid("5D0C3B8E-6F3A-4E0B-9C57-2A1F8E4D7B62");
        public override string ToolName => "Clear Manual Fix Log";

        protected override void Run() => Log.Clear();
    }

    /// <summary>
    /// The system values the manual fix form shows.
    /// </summary>
    public class MySystemInfo
    {
        public static MySystemInfo Instance { get; } = new MySystemInfo();

        public string SKN => SystemInfo.Instance.SystemInformation?.ProductId;
        public string ProductName => SystemInfo.Instance.SystemInformation?.Model;
    }
}
