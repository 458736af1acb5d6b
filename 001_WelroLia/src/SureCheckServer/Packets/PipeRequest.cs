/*
 * Calls that arrive over the named pipes come from this machine's own programs; the controllers
 * they are passed to see them as requests from the registered user agent.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using WelroLia;

namespace SureCheckServer.Packets
{
    static class PipeRequest
    {
        public static void AsLocalAgent(Controller controller)
        {
            controller.ControllerContext.HttpContext = new DefaultHttpContext();
            controller.ControllerContext.HttpContext.Request.Headers["User-Agent"] = DorlabexRegistry.GetUserAgent();
        }
    }
}
