using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ToolFrameworkPackage;
using Xunit;

namespace WelroLia.Tests
{
    public class FrameworkControllerTests
    {
        const string audioTone = "8e2374d3-9406-41de-a634-b9d0fa7803bd";

        [Fact]
        public async Task InfoAnswersFromTheFrameworkAndSettingsArePostedToTheirFile()
        {
            Assert.Equal(SystemInfo.Instance.ApplicationVersion.ToString(), (await Api.Send("GET", "/api/version")).Body);
            Assert.Equal("WelroLia", (await Api.Send("GET", "/api/programname")).Body);
            Assert.Equal(HttpStatusCode.Accepted, (await Api.Send("POST", "/api/settings", "{\"repairMode\":true}")).Status);
            Assert.Contains("\"RepairMode\":true", File.ReadAllText(Started.Settings.FileName));
            File.Delete(Started.Settings.FileName);
        }

        [Fact]
        public async Task StagedTestsRunAndTheirResultsAndLogsAreRead()
        {
            Started.WaitIdle();
            Assert.Equal("false", (await Api.Send("PUT", "/api/stage/" + Guid.NewGuid())).Body);
            Assert.Equal("true", (await Api.Send("PUT", "/api/stage/" + audioTone)).Body);
            await Api.Send("PUT", "/api/execute");
            Started.WaitWhileExecuting();

            Assert.EndsWith(": ExecutionPassed", (await Api.Send("GET", $"/api/logdata/{audioTone}/latest")).Body);
            Assert.Contains(audioTone, (await Api.Send("GET", "/api/history")).Body);
        }

        [Fact]
        public async Task AbortEndsTheRunningTestOfATimedRunAndCancelEndsTheRun()
        {
            const string webcam = "9dff918d-5180-4b7d-b2cd-e0d2b11d95e0";
            Started.WaitIdle();
            foreach (var stop in new[] { "abort", "cancel" })
            {
                await Api.Send("PUT", "/api/stage/" + audioTone);
                await Api.Send("PUT", "/api/stage/" + webcam);
                await Api.Send("PUT", "/api/execute/2000");
                Thread.Sleep(500);
                var status = (await Api.Send("GET", "/api/status")).Json();
                Assert.True((bool)status["executing"]);
                Assert.InRange((long)status["remainingTime"], 1, 1600);
                await Api.Send("PUT", "/api/" + stop);
                Thread.Sleep(stop == "abort" ? 2500 : 300);

                status = (await Api.Send("GET", "/api/status")).Json();
                Assert.False((bool)status["executing"]);
                var states = status["statuses"].ToDictionary(s => (string)s["id"], s => (State)(int)s["state"]);
                Assert.Equal(State.Cancelled, states[audioTone]);
                Assert.Equal(stop == "abort" ? State.ExecutionPassed : State.ReadyToExecute, states[webcam]);
            }
            Started.Framework.UnStage(new Guid(webcam));
        }

        [Fact]
        public async Task LoginWritesTheHtmlCsvAndCeementLogsOfTheNextRun()
        {
            Started.WaitIdle();
            Assert.Equal(HttpStatusCode.Accepted, (await Api.Send("POST", "/api/login/agent7/CSO42")).Status);
            await Api.Send("PUT", "/api/stage/" + audioTone);
            await Api.Send("PUT", "/api/execute");
            Started.WaitWhileExecuting();

            Assert.Contains("agent7", File.ReadAllText(SystemInfo.Instance.Platform.GetFullLogPath("CSO42", ".html")));
            Assert.Contains("\"CSO42\",\"" + audioTone, File.ReadAllText(SystemInfo.Instance.Platform.GetFullLogPath("CSO42", ".csv")));
            Assert.True(File.Exists(SystemInfo.Instance.Platform.GetFullLogPath("CSO42", ".csv.md5")));
            Assert.Contains("TestName = Audio Tone Test", File.ReadAllText(SystemInfo.Instance.Platform.GetFullLogPath("CSO42", "CeeHistory.log")));
            Started.Framework.CSOSession = string.Empty;
        }

        [Fact]
        public async Task QrCodesAreDrawnOnlyForFailureIdsOfTheRightForm()
        {
            var qr = await Api.Send("GET", "/api/qrcode?failureId=ab12cd-34ef56-gh78ij-90kl12&testId=" + audioTone);
            Assert.StartsWith("data:image/gif;base64,", qr.Body);
            Assert.Equal(HttpStatusCode.BadRequest, (await Api.Send("GET", "/api/qrcode?failureId=ab12-cd34-ef56-gh78&testId=" + audioTone)).Status);
        }

        [Fact]
        public async Task FeedbackAndFailureLookupsReachTheRemoteServicesAndEventsNeedAKnownLevel()
        {
            Assert.Equal(HttpStatusCode.Accepted, (await Api.Send("POST", "/api/sendfeedback?helpful=No&message=too%20slow")).Status);
            Assert.Contains("Comments=too%20slow", File.ReadAllText(Environment.GetEnvironmentVariable("REMOTE_SERVICES_LOG")));
            Assert.Equal(HttpStatusCode.Accepted, (await Api.Send("POST", "/api/sendevent?level=information&source=Page&eventId=100", "[\"x\"]")).Status);
            Assert.Equal(HttpStatusCode.BadRequest, (await Api.Send("POST", "/api/sendevent?level=loud&source=Page&eventId=100", "[\"x\"]")).Status);
            Assert.Matches(@"^\d+-\d+-\d+$", (await Api.Send("GET", "/api/passid/" + audioTone)).Body);
            Assert.Equal(new[] { "http://127.0.0.1:48090/support/AB12CD-34EF56-GH78IJ-90KL12" },
                CommodityTracking.GetSectionUrls("AB12CD-34EF56-GH78IJ-90KL12", SystemInfo.Instance, new Newtonsoft.Json.Linq.JObject()));
        }
    }
}
