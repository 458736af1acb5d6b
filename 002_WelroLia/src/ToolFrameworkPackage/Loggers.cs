/*
 * The history's file writers. HTMLLogger writes the results as a standalone HTML report,
 * CSVLogger as comma-separated lines with an MD5 file beside them, and CEEmentLogger as the
 * CeeHistory.log key = value blocks with their MD5. Each writes through the platform's log path
 * for the session's CSO, where History2 looks for them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace ToolFrameworkPackage
{
    public class HTMLLogger : ILogWriter
    {
        private readonly IPlatform platform;
        private readonly ILocalizedSystemInfo localizedSystemInfo;
        private readonly IEnumerable<ITool> tools;
        private readonly string agent;
        private readonly string cso;

        public HTMLLogger(IPlatform platform, ILocalizedSystemInfo localizedSystemInfo, ISystemInfo systemInfo,
            IEnumerable<ITool> tools, string agent = null, string cso = null)
        {
            this.platform = platform;
            this.localizedSystemInfo = localizedSystemInfo;
            this.tools = tools;
            this.agent = agent;
            this.cso = cso;
        }

        public void WriteLog(IEnumerable<HistoryRecord> records)
        {
            platform.WriteLogFile(GetLogAsStandalone(records), cso, ".html");
        }

        public string GetLogAsStandalone(IEnumerable<HistoryRecord> records)
        {
            string Cell(object value) => "<td>" + WebUtility.HtmlEncode(value?.ToString() ?? string.Empty) + "</td>";
            var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>")
                .Append(WebUtility.HtmlEncode(platform.GetProgramName())).Append("</title></head><body><table>");
            foreach (var item in localizedSystemInfo.LocalizedSystemInfo ?? new Dictionary<string, string>())
            {
                html.Append("<tr>").Append(Cell(item.Key)).Append(Cell(item.Value)).Append("</tr>");
            }
            if (!string.IsNullOrEmpty(agent) || !string.IsNullOrEmpty(cso))
            {
                html.Append("<tr>").Append(Cell("Agent")).Append(Cell(agent)).Append("</tr><tr>").Append(Cell("CSO")).Append(Cell(cso)).Append("</tr>");
            }
            html.Append("</table><table><tr><th>Test</th><th>Instance</th><th>Start</th><th>Duration</th><th>Result</th><th>Error code</th></tr>");
            foreach (var record in records ?? Enumerable.Empty<HistoryRecord>())
            {
                string name = tools?.FirstOrDefault(t => t.Id == record.Id)?.ToolName ?? record.ToolName;
                html.Append("<tr>").Append(Cell(name)).Append(Cell(record.Instance)).Append(Cell(record.FormattedStartTime))
                    .Append(Cell(record.ElapsedTime)).Append(Cell(record.Result)).Append(Cell(record.ErrorCode)).Append("</tr>");
            }
            return html.Append("</table></body></html>").ToString();
        }
    }

    public class CSVLogger : ILogWriter
    {
        private readonly IPlatform platform;
        private readonly ISystemInfo systemInfo;
        private readonly string agent;
        private readonly string cso;

        public CSVLogger(IPlatform platform, ISystemInfo systemInfo, string agent, string cso)
        {
            this.platform = platform;
            this.systemInfo = systemInfo;
            this.agent = agent;
            this.cso = cso;
        }

        public void WriteLog(IEnumerable<HistoryRecord> records)
        {
            string Field(object value) => "\"" + (value?.ToString() ?? string.Empty).Replace("\"", "\"\"") + "\"";
            var csv = new StringBuilder("SerialNumber,Agent,CSO,TestId,Test,Instance,StartTime,StopTime,Result,ErrorCode\r\n");
            foreach (var r in records)
            {
                csv.AppendLine(string.Join(",", new object[] { systemInfo.SerialNumber, agent, cso, r.Id, r.ToolName, r.Instance,
                    r.FormattedStartTime, r.StopTime.ToString("s"), r.Result, r.ErrorCode }.Select(Field)));
            }
            LogFiles.WriteWithMd5(platform, csv.ToString(), cso, ".csv");
        }
    }

    public class CEEmentLogger : ILogWriter
    {
        private readonly IPlatform platform;
        private readonly ICeementSystem ceementSystem;
        private readonly string cso;

        public CEEmentLogger(IPlatform platform, ISystemInfo systemInfo, ICeementSystem ceementSystem, string cso)
        {
            this.platform = platform;
            this.ceementSystem = ceementSystem;
            this.cso = cso;
        }

        public void WriteLog(IEnumerable<HistoryRecord> records)
        {
            var log = new StringBuilder();
            foreach (var r in records)
            {
                log.Append("SerialNumber = ").Append(ceementSystem.SerialNumber).Append('\n')
                    .Append("Product = ").Append(ceementSystem.Product).Append('\n')
                    .Append("BiosVersion = ").Append(ceementSystem.BiosVersion).Append('\n')
                    .Append("TestName = ").Append(r.ToolName).Append('\n')
                    .Append((r as HistoryRecord2 ?? new HistoryRecord2(r)).ToLog()).Append('\n');
            }
            LogFiles.WriteWithMd5(platform, log.ToString(), cso, "CeeHistory.log");
        }
    }

    internal static class LogFiles
    {
        public static void WriteWithMd5(IPlatform platform, string text, string cso, string extension)
        {
            platform.WriteLogFile(text, cso, extension);
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                platform.WriteLogFile(BitConverter.ToString(hash).Replace("-", string.Empty), cso, extension + ".md5");
            }
        }
    }
}
