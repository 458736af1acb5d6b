/*
 * Client side of the sessions named pipe. One channel factory and one proxy, created when the
 * class is first used, serve every static call (the proxy is replaced when a failed call leaves it
 * faulted), and each method forwards its arguments unchanged to the service.
 */
using System.Collections.Generic;
using System.ServiceModel;
using SureCheck.Models;
using ToolFrameworkPackage;

namespace SureCheck.WcfService
{
    public class SessionsClient
    {
        static ChannelFactory<ISessionsService> pipeFactory =
            new ChannelFactory<ISessionsService>(
                new NetNamedPipeBinding(),
                new EndpointAddress("net.pipe://localhost/PipeSessions"));

        static ISessionsService channel = pipeFactory.CreateChannel();
        static ISessionsService pipeProxy => WcfService.Usable(pipeFactory, ref channel);

        public static IEnumerable<SessionModel> Get()
        {
            return pipeProxy.GetSessions();
        }

        public static SessionModel Get(string id)
        {
            return pipeProxy.Get(id);
        }

        /// <summary>
        /// The defaults send a null session id and launch point 0 as they are; their meaning is
        /// decided by the service.
        /// </summary>
        public static SessionModel Post(
            IEnumerable<ToolStatus> tests,
            string sessionId = null,
            int launchPoint = 0)
        {
            return pipeProxy.Post(tests, sessionId, launchPoint);
        }
    }
}
