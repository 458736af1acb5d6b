/*
 * Reads the supported test names and the test history from the framework named pipe through one
 * proxy shared by all calls, replaced when a failed call leaves it faulted. History arrives as a
 * JSON string and is deserialized with Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Newtonsoft.Json;
using ToolFrameworkPackage;

namespace SureCheck.WcfService
{
    public class FrameworkClient
    {
        static ChannelFactory<IFrameworkService> pipeFactory =
            new ChannelFactory<IFrameworkService>(
                new NetNamedPipeBinding(),
                new EndpointAddress("net.pipe://localhost/PipeFramework"));

        static IFrameworkService channel = pipeFactory.CreateChannel();
        static IFrameworkService pipeProxy => WcfService.Usable(pipeFactory, ref channel);

        public static IEnumerable<string> GetSupportedTests()
        {
            return pipeProxy.GetSupportedTests();
        }

        public static IEnumerable<HistoryRecord2> GetHistory(DateTime startTime)
        {
            try
            {
                // Converts to UTC and formats with milliseconds and a literal Z; for example, a
                // local 14:30:05.123 at UTC+2 is sent with the time part T12:30:05.123Z.
                string logTime = startTime.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'");
                return FromJson<IEnumerable<HistoryRecord2>>(pipeProxy.GetHistory(logTime));
            }
            catch { } // this is to avoid throwing this exception to the highest level

            // Any failure, whether from the pipe call or from JSON parsing, ends here, so callers
            // must handle null as well as an empty sequence.
            return null;
        }

        /// <summary>
        /// A JSON text of "null" deserializes to null.
        /// </summary>
        static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
