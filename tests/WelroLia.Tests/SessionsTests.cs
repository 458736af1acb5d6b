using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace WelroLia.Tests
{
    public class SessionsTests
    {
        [Fact]
        public async Task ASessionOfTwoTestsRunsAndIsReadBack()
        {
            Started.WaitIdle();
            var created = await Api.Send("POST", "/api/sessions?sessionId=5e55a0b1-0000-4000-8000-000000000001",
                "[{\"id\":\"8E2374D3-9406-41DE-A634-B9D0FA7803BD\"},{\"id\":\"9DFF918D-5180-4B7D-B2CD-E0D2B11D95E0\"}]");
            Assert.Equal(HttpStatusCode.Accepted, created.Status);

            var read = await Api.Send("GET", "/api/sessions/5e55a0b1-0000-4000-8000-000000000001");
            for (int i = 0; i < 100 && (read.Json()["status"].Type == Newtonsoft.Json.Linq.JTokenType.Null || (bool)read.Json()["status"]["executing"]); i++)
            {
                Thread.Sleep(200);
                read = await Api.Send("GET", "/api/sessions/5e55a0b1-0000-4000-8000-000000000001");
            }
            Assert.Equal(new[] { 7, 7 }, read.Json()["status"]["statuses"].Select(s => (int)s["state"]));
            Assert.Equal(HttpStatusCode.Created, (await Api.Send("PUT", "/api/sessions/5e55a0b1-0000-4000-8000-000000000001?cancel=true")).Status);
        }

        [Fact]
        public void LoggedSessionsComeBackAfterARestartAndSessionsAddedMeanwhileAreListed()
        {
            var log = new ToolFrameworkPackage.EventLogger("IXVEVO Diagnostics");
            log.Information("Session", 133, "Session Test Results", "{\"Id\":\"restored\",\"Status\":{}}");
            log.Information("Session", 133, "Session Test Results");
            var runner = Activator.CreateInstance(typeof(SureCheck.Models.SessionModel).Assembly.GetType("SureCheck.Controllers.SessionRunner"), true);
            IEnumerable<SureCheck.Models.SessionModel> Sessions() => (IEnumerable<SureCheck.Models.SessionModel>)runner.GetType().GetProperty("Sessions").GetValue(runner);
            using ((IDisposable)runner)
            {
                Assert.Equal("restored", Sessions().Last().Id);
                Parallel.For(0, 1000, i =>
                {
                    runner.GetType().GetMethod("AddSession").Invoke(runner, new object[] { new SureCheck.Models.SessionModel { Id = i.ToString() } });
                    Assert.All(Sessions(), s => Assert.NotNull(s));
                });
                Assert.Equal(10, Sessions().Count());
            }
        }

        [Fact]
        public async Task UnknownSessionsTestsAndReusedIdsAreRefused()
        {
            Assert.Equal(HttpStatusCode.NotFound, (await Api.Send("GET", "/api/sessions/none")).Status);
            Assert.Equal(HttpStatusCode.BadRequest, (await Api.Send("POST", "/api/sessions", "[{\"id\":\"00000000-0000-0000-0000-000000000001\"}]")).Status);
            await Api.Send("POST", "/api/sessions?sessionId=5e55a0b1-0000-4000-8000-000000000002", "[{\"id\":\"8E2374D3-9406-41DE-A634-B9D0FA7803BD\"}]");
            Assert.Equal(HttpStatusCode.BadRequest, (await Api.Send("POST", "/api/sessions?sessionId=5E55A0B1-0000-4000-8000-000000000002", "[{\"id\":\"8E2374D3-9406-41DE-A634-B9D0FA7803BD\"}]")).Status);
        }
    }
}
