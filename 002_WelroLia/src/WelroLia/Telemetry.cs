/*
 * Sends telemetry events to the collector named by the TelemetryUrl setting, one JSON post per
 * event; with no collector set, events are dropped. Failures to send are ignored.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace WelroLia
{
    public static class Telemetry
    {
        private static readonly HttpClient client = new HttpClient();
        private static string collectorUrl;

        public static void Initialize()
        {
            collectorUrl = ToolFrameworkPackage.Settings.Current.TelemetryUrl;
        }

        public static void TelemetryLogsWriteEvent(Dictionary<string, string> properties, EventLogEntryType type, EventLoggerInstanceId id)
        {
            if (string.IsNullOrEmpty(collectorUrl))
            {
                return;
            }
            string json = JsonConvert.SerializeObject(new { Type = type.ToString(), EventId = (long)id, Properties = properties });
            try
            {
                client.PostAsync(collectorUrl, new StringContent(json, Encoding.UTF8, "application/json")).Wait();
            }
            catch
            {
            }
        }
    }
}
