/*
 * Serves test sessions to other local programs by passing each call unchanged to a
 * PipeServerSessions built from the shared tool framework. That object lists sessions, finds one
 * by id, or creates one from a set of tests.
 */
using SureCheck.Models;
using SureCheck.WcfService;
using System.Collections.Generic;
using System.ServiceModel;
using ToolFrameworkPackage;

namespace SureCheckServer.Packets
{
    public class SessionsService : ISessionsService
    {
        private PipeServerSessions service;

        public SessionsService()
        {
            service = new PipeServerSessions(WelroLia.UserInterface.ToolFramework);
        }

        public IEnumerable<SessionModel> GetSessions()
        {
            return service.Get();
        }

        public SessionModel Get(string id)
        {
            return service.Get(id);
        }

        public SessionModel Post(IEnumerable<ToolStatus> tests, string sessionId = null, int launchPoint = 0)
        {
            return service.Post(tests, sessionId, launchPoint);
        }
    }
}
