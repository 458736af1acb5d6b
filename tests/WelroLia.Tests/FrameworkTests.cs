using System;
using System.Linq;
using System.Threading;
using ToolFrameworkPackage;
using Xunit;

namespace WelroLia.Tests
{
    public class FrameworkTests
    {
        static readonly Guid audioTone = new Guid("8E2374D3-9406-41DE-A634-B9D0FA7803BD");
        static readonly Guid webcam = new Guid("9DFF918D-5180-4B7D-B2CD-E0D2B11D95E0");

        [Fact]
        public void ASessionOfTwoStandInTestsLeavesTheirResultsInHistory()
        {
            var framework = Started.Framework;
            Started.WaitIdle();
            Assert.True(framework.Stage(audioTone));
            Assert.True(framework.Stage(webcam));
            var session = new SessionData { SessionId = Guid.NewGuid().ToString() };

            framework.Execute(session);
            Started.WaitWhileExecuting();

            var records = framework.History.GetRecords(session).ToList();
            Assert.Equal(new[] { audioTone, webcam }.OrderBy(g => g), records.Select(r => r.Id).OrderBy(g => g));
            Assert.All(records, r => Assert.Equal(State.ExecutionPassed, r.Result));
        }
    }
}
