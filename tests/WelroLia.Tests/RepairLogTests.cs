using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ToolFrameworkPackage;
using Xunit;

namespace WelroLia.Tests
{
    public class RepairLogTests
    {
        static readonly Guid repairLog = new RALRIZOLogTool().Id;

        /// <summary>Runs the tool through the framework and works its form as a user would.</summary>
        static void RunWithForm(Action<frmRALRIZOLog> work)
        {
            Started.WaitIdle();
            Started.Framework.Stage(repairLog);
            Started.Framework.Execute();
            frmRALRIZOLog form = null;
            for (int i = 0; i < 100 && form == null; i++)
            {
                Thread.Sleep(100);
                form = Application.OpenForms.OfType<frmRALRIZOLog>().FirstOrDefault();
            }
            form.Invoke(new Action(() => work(form)));
            Started.WaitWhileExecuting();
        }

        static T Control<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        [Fact]
        public void SaveWritesTheDatedRowCancelWritesNothingAndClearEmptiesTheKeptRow()
        {
            string log = Path.Combine(Settings.Current.RepairLogFolder, DateTime.Now.ToString("dd-MMM-yyyy") + "_manual_fix_log.txt");
            File.Delete(log);

            RunWithForm(form => Control<Button>(form, "btnCancel").PerformClick());
            Assert.False(File.Exists(log));

            RunWithForm(form =>
            {
                Control<TextBox>(form, "tboxCompany").Text = "Repair Co";
                Control<TextBox>(form, "tboxIssueCode").Text = "12";
                Control<TextBox>(form, "tboxRootCode").Text = "7";
                Control<Button>(form, "btnSave").PerformClick();
            });
            RunWithForm(form =>
            {
                Control<TextBox>(form, "tboxCompany").Text = "Second Co";
                Control<Button>(form, "btnSave").PerformClick();
            });
            string text = File.ReadAllText(log);
            Assert.Contains("\"Repair Co\"", text);
            Assert.Contains("\"12-7\"", text);
            Assert.Contains("\"Second Co\"", text);
            Assert.Single(RALRIZOLogTool.Log.Rows.Cast<System.Data.DataRow>());

            new ClearRALRIZOLogTool().Execute(new ToolExecutionContext());
            Assert.Empty(RALRIZOLogTool.Log.Rows);
        }
    }
}
