using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using ToolFrameworkPackage;
using WelroLia.Host;

namespace WelroLia.Tests
{
    /// <summary>The framework as the program starts it, shared by the tests.</summary>
    static class Started
    {
        public static readonly ToolFramework Framework = Program.CreateFramework(out Settings);
        public static readonly Settings Settings;

        /// <summary>Waits for the framework's run to end, 30 seconds at most.</summary>
        public static void WaitWhileExecuting()
        {
            for (int i = 0; i < 300 && Framework.Executing; i++) Thread.Sleep(100);
        }

        /// <summary>
        /// Waits until no session the web API started is waiting or running, and the session
        /// runner has unstaged the last one's tests.
        /// </summary>
        public static void WaitIdle()
        {
            for (int i = 0; i < 300; i++)
            {
                var sessions = Api.Send("GET", "/api/sessions").Result.Json();
                if (!Framework.Executing && sessions.All(s => s["status"].Type != JTokenType.Null && !(bool)s["status"]["executing"]))
                {
                    Thread.Sleep(1500);
                    return;
                }
                Thread.Sleep(100);
            }
        }
    }
}
