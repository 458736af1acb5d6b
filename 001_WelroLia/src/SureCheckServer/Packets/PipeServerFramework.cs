/*
 * Wraps a FrameworkController so pipe-server code can call its actions directly and get plain
 * values back instead of MVC action results. The constructor builds the controller from the
 * injected services and hands it to PipeRequest.AsLocalAgent before any query method can run. Each
 * query method calls one controller action, casts the result to OkObjectResult and returns its
 * Value cast to the expected sequence type, so any other result type or value type comes back as
 * null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ToolFrameworkPackage;
using Interfaces;
using WelroLia;
using Newtonsoft;
using Microsoft.AspNetCore.Mvc;

namespace SureCheckServer.Packets
{
    public class PipeServerFramework
    {
        IToolFramework framework;
        ISureCheckDirector director;
        Settings settings;
        ISystemInfo system;
        ILocalizeContext localize;
        FrameworkController controller;

        public PipeServerFramework(IToolFramework framework,
            ISureCheckDirector director, Settings settings, ISystemInfo system, ILocalizeContext localize)
        {
            this.framework = framework;
            this.director = director;
            this.settings = settings;
            this.system = system;
            this.localize = localize;
            this.controller = new FrameworkController(framework, director, settings, system, localize);
            PipeRequest.AsLocalAgent(controller);
        }

        public IEnumerable<string> GetSupportedTests()
        {
            var result = controller.SupportedTests() as OkObjectResult;
            return result?.Value as IEnumerable<string>;
        }
        public IEnumerable<HistoryRecord> GetHistory(string startTime)
        {
            var result = controller.GetHistory(startTime) as OkObjectResult;
            return result?.Value as IEnumerable<HistoryRecord>;
        }
    }
}
