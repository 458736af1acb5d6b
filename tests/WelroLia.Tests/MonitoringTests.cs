using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace WelroLia.Tests
{
    public class MonitoringTests
    {
        [Fact]
        public void MonitoringTasksAreCreatedOnceAndSwitchedOffAndOnTogether()
        {
            var monitors = new MonitorsService();
            monitors.CreateTasks();
            monitors.CreateTasks();
            SureCheck.Controllers.TaskScheduler.CreateTask("Monitor", "not a monitor", new Microsoft.Win32.TaskScheduler.Action[0], new Microsoft.Win32.TaskScheduler.Trigger[0], true);
            Assert.Equal(2, SureCheck.Controllers.TaskScheduler.GetTasks("Monitor-").Count());
            SureCheck.Controllers.TaskScheduler.DeleteTask("Monitor");
            Assert.True(monitors.TasksAreEnabled());

            monitors.EnableTasks(false);
            Assert.False(monitors.TasksAreEnabled());
            monitors.EnableTasks(true);
            Assert.All(SureCheck.Controllers.TaskScheduler.GetTasks("Monitor-"), t => Assert.True(t.Enabled));
        }

        [Fact]
        public void TheUrlProtocolIsRegisteredToStartThisProgramAndRemoved()
        {
            var protocol = new CustomProtocol();
            protocol.RegisterUrlProtocol();
            using (var command = Registry.CurrentUser.OpenSubKey(CustomProtocol.KeyPath + @"\shell\open\command"))
            {
                Assert.EndsWith("\" \"%1\"", (string)command.GetValue(string.Empty));
            }
            protocol.UnregisterUrlProtocol();
            Assert.Null(Registry.CurrentUser.OpenSubKey(CustomProtocol.KeyPath));
        }
    }
}
