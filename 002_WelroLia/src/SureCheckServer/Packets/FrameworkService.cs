/*
 * Answers queries from other local programs about supported tests and history by delegating to a
 * PipeServerFramework. That object is built from the shared tool framework, director, settings and
 * system-info singletons, and history results are turned into a JSON string before they leave the
 * service.
 */
using WelroLia;
using Newtonsoft.Json;
using SureCheck.WcfService;
using System.Collections.Generic;
using System.ServiceModel;
using ToolFrameworkPackage;

namespace SureCheckServer.Packets
{
    public class FrameworkService : IFrameworkService
    {
        private PipeServerFramework service;

        public FrameworkService()
        {
            service = new PipeServerFramework(
                WelroLia.UserInterface.ToolFramework,
                WelroLia.Director.Instance,
                WelroLia.UserInterface.Settings,
                ToolFrameworkPackage.SystemInfo.Instance,
                ToolFrameworkPackage.SystemInfo.Instance 
                );
        }

        public IEnumerable<string> GetSupportedTests()
        {
            return service.GetSupportedTests();
        }

        public string GetHistory(string startTime)
        {
            return AsJson(service.GetHistory(startTime));
        }

        static string AsJson(object o)
        {
            return JsonConvert.SerializeObject(o);
        }
    }
}
