/*
 * Does what the program's UserInterface does at start, without WPF: creates the tool framework
 * with the director's tools and the history with its log writers, starts the pipe services and
 * the web API, then prints the API's address and the User-Agent its endpoints accept and runs
 * until standard input closes or a line is entered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SureCheck.WcfService;
using ToolFrameworkPackage;

namespace WelroLia.Host
{
    public static class Program
    {
        public static ToolFramework CreateFramework(out Settings settings)
        {
            var systemInfo = SystemInfo.Instance;
            var framework = new ToolFramework(systemInfo.Platform, Director.Instance, systemInfo);
            var discovery = Director.Instance.InitializeDiscovery(framework);
            framework.History = new History2(framework.Platform, systemInfo, framework, framework.CSOSession, new List<ILogWriter>
            {
                new HTMLLogger(framework.Platform, systemInfo, systemInfo, framework.ToolLoader.ToolContextDictionary.Values.Select(s => s.Tool)),
                new CEEmentLogger(framework.Platform, systemInfo, systemInfo, framework.CSOSession),
                new TelemetryLogger(framework.Platform, systemInfo, systemInfo, framework.CSOSession),
                new RecordLogger(framework.Platform, systemInfo, systemInfo, framework.CSOSession),
                new MonitoringLogger()
            });
            settings = Settings.Create(framework.Platform, framework.CSOSession);
            discovery.Wait();
            framework.ToolLoader.Load(framework.Director.Tools).Wait();
            HttpSecurity.SetUserAgent();
            Telemetry.Initialize();
            return framework;
        }

        public static void Main()
        {
            var framework = CreateFramework(out Settings settings);
            framework.ExceptionRaised.Subscribe(e => Console.Error.WriteLine($"{e.Source}: {e.Message}"));
            WcfService.Start();
            using (WebApiHost.Start(framework, Director.Instance, settings, SystemInfo.Instance, SystemInfo.Instance, () => null, null))
            {
                Console.WriteLine(BaseUriFactory.BaseUri);
                Console.WriteLine("User-Agent: " + DorlabexRegistry.GetUserAgent());
                Console.ReadLine();
            }
        }
    }
}
