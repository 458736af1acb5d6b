/*
 * Exposes SessionsController actions as direct method calls for the pipe server and unwraps their
 * action results into session models. The constructor builds the controller from the tool
 * framework and hands it to PipeRequest.AsLocalAgent. Post expects an AcceptedResult and both Get
 * overloads expect an OkObjectResult. Any other result, or a Value of another type, comes back as
 * null.
 */
using System.Collections.Generic;
using System.Linq;
using ToolFrameworkPackage;
using SureCheck.Models;
using SureCheck.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace SureCheckServer.Packets 
{
    public class PipeServerSessions
    {
        IToolFramework framework;
        SessionsController controller;

        public PipeServerSessions(IToolFramework framework)
        {
            this.framework = framework;
            this.controller = new SessionsController(framework);
            PipeRequest.AsLocalAgent(controller);
        }

        public SessionModel Post(IEnumerable<ToolStatus> tests, string sessionId = null, int launchPoint = 0)
        {
            var result = controller.Post(tests.ToList(), sessionId, launchPoint) as AcceptedResult;
            return result?.Value as SessionModel;
        }
        public IEnumerable<SessionModel> Get()
        {
            var result = controller.Get() as OkObjectResult;
            return result?.Value as IEnumerable<SessionModel>;
        }
        public SessionModel Get(string id)
        {
            // The prefix is only skipped by length, not checked, so "/api/sessions/abc" gives
            // "abc". An id shorter than the prefix makes Substring throw.
            var nonRelativeId = id.Substring("/api/sessions/".Length);
            var result = controller.Get(nonRelativeId) as OkObjectResult;
            return result?.Value as SessionModel;
        }
    }
}
