using System.Linq;
using SureCheckServer.Packets;
using ToolFrameworkPackage;
using Xunit;

namespace WelroLia.Tests
{
    /// <summary>The server side of the named pipes, which Mono's WCF cannot carry a call to.</summary>
    public class PipeServerTests
    {
        [Fact]
        public void TheFrameworkPipeAnswersSupportedTestsAndHistory()
        {
            var server = new PipeServerFramework(Started.Framework, Director.Instance, Started.Settings, SystemInfo.Instance, SystemInfo.Instance);
            Assert.Contains("53a826d5-9440-4b66-8cab-bf8a44956a7e", server.GetSupportedTests().Select(t => t.ToLowerInvariant()));

            Started.WaitIdle();
            Started.Framework.Stage(new System.Guid("8E2374D3-9406-41DE-A634-B9D0FA7803BD"));
            Started.Framework.Execute();
            Started.WaitWhileExecuting();
            var latest = Started.Framework.History.Records.First();
            Assert.Contains(server.GetHistory(latest.StartTime.ToString("o")), r => r.Id == latest.Id);
        }

        [Fact]
        public void TheSessionsPipeCreatesListsAndFindsSessions()
        {
            var server = new PipeServerSessions(Started.Framework);
            var created = server.Post(new[] { new ToolStatus { Id = new System.Guid("9DFF918D-5180-4B7D-B2CD-E0D2B11D95E0") } });
            Assert.Contains(server.Get(), s => s.Id == created.Id);
            Assert.Equal(created.Id, server.Get(created.Url).Id);
            Started.WaitIdle();
        }
    }
}
