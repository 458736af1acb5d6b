/*
 * The background monitoring: two scheduled tasks that start this program daily with
 * -batterystatustest and -smartchecktest, switched on or off together, and the process checks that
 * the notification modes make before they show a dialog.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Win32.TaskScheduler;
using TaskScheduler = SureCheck.Controllers.TaskScheduler;

namespace WelroLia
{
    public class MonitorsService
    {
        private const string TaskPrefix = "Monitor-";
        private static readonly string[] TestSwitches = { "batterystatustest", "smartchecktest" };

        /// <summary>
        /// Registers each monitoring task that is not registered yet; existing ones keep their
        /// enabled state.
        /// </summary>
        public void CreateTasks()
        {
            string program = Process.GetCurrentProcess().MainModule.FileName;
            foreach (string testSwitch in TestSwitches.Where(s => TaskScheduler.GetTask(TaskPrefix + s) == null))
            {
                TaskScheduler.CreateTask(TaskPrefix + testSwitch, "Monitoring " + testSwitch,
                    new Action[] { new ExecAction(program, "-" + testSwitch) },
                    new Trigger[] { new DailyTrigger { DaysInterval = 1 } }, true);
            }
        }

        public bool TasksAreEnabled()
        {
            return TaskScheduler.GetTasks(TaskPrefix).Any(t => t.Enabled);
        }

        public void EnableTasks(bool enable)
        {
            foreach (Task task in TaskScheduler.GetTasks(TaskPrefix).ToList())
            {
                TaskScheduler.ChangeTask(task.Name, task.Definition.RegistrationInfo.Description,
                    task.Definition.Actions.ToList(), task.Definition.Triggers.ToList(), enable);
            }
        }

        /// <summary>
        /// True when another process of this program is running.
        /// </summary>
        public static bool UIisRunning()
        {
            Process current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName).Any(p => p.Id != current.Id);
        }

        /// <summary>
        /// Waits while the running instance reports a session that is still executing; returns
        /// at once when no instance answers on the sessions pipe.
        /// </summary>
        public static void WaitWhileTestsAreRunning()
        {
            while (UIisRunning() && SessionsExecuting())
            {
                Thread.Sleep(1000);
            }
        }

        private static bool SessionsExecuting()
        {
            try
            {
                return SureCheck.WcfService.SessionsClient.Get().Any(s => s.Status != null && s.Status.Executing);
            }
            catch
            {
                return false;
            }
        }
    }
}
