using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolFrameworkPackage;
using Xunit;

namespace WelroLia.Tests
{
    public class HistoryTests
    {
        [Fact]
        public void ResultsAreRecordedWithAPassIdAndReadBackByTheNextStart()
        {
            var platform = SystemInfo.Instance.Platform;
            var history = new History2(platform, SystemInfo.Instance, Started.Framework, string.Empty,
                new List<ILogWriter> { new RecordLogger(platform, SystemInfo.Instance, SystemInfo.Instance, string.Empty) });
            var start = new DateTime(2026, 1, 2, 3, 4, 5);
            var failedAt = start.AddMinutes(1);
            history.LogReading(new ITestResult[]
            {
                new TestResult { Id = new Guid("53A826D5-9440-4B66-8CAB-BF8A44956A7E"), ToolName = "Short Drive Self-Test", StartTime = start, EndTime = start, ExecutionState = State.ExecutionPassed, MetaData = new ToolMetaData() },
                new TestResult { Id = new Guid("53A826D5-9440-4B66-8CAB-BF8A44956A7E"), ToolName = "Short Drive Self-Test", StartTime = failedAt, EndTime = failedAt, ExecutionState = State.ExecutionFailed, MetaData = new ToolMetaData { ToolError = 5 } }
            });

            var restarted = new History2(platform, SystemInfo.Instance, Started.Framework, string.Empty).Records.Cast<HistoryRecord2>().ToList();
            var passed = restarted.Single(r => r.StartTime == start);
            var failed = restarted.Single(r => r.StartTime == failedAt);
            Assert.Matches(@"^\d+-\d+-\d+$", passed.PassID);
            Assert.Matches("^[A-Z0-9]{6}-[A-Z0-9]{6}-[A-Z0-9]{6}-[A-Z0-9]{6}$", failed.FailureId);
            Assert.Equal("0005", failed.ErrorCode);
            Assert.False(history.GetLastResult(new Guid("53A826D5-9440-4B66-8CAB-BF8A44956A7E")));
        }

        [Fact]
        public void ALegacyHistoryFileIsMigratedOnceAndKeptAfterwards()
        {
            var platform = SystemInfo.Instance.Platform;
            var start = new DateTime(2025, 5, 6, 7, 8, 9);
            string legacy = platform.GetFullLogPath(string.Empty, ".json");
            File.WriteAllText(legacy, "{\"Records\":[{\"Id\":\"9f8e8ee1-02f7-414f-87e0-24fc8798e6b7\",\"ToolName\":\"Disk Read Verify\",\"StartTime\":\"" + start.ToString("s") + "\",\"Result\":7}]}");

            Assert.Contains(new History2(platform, SystemInfo.Instance, Started.Framework, string.Empty).Records, r => r.StartTime == start);
            Assert.False(File.Exists(legacy));
            Assert.Single(new History2(platform, SystemInfo.Instance, Started.Framework, string.Empty).Records, r => r.StartTime == start);
        }
    }
}
