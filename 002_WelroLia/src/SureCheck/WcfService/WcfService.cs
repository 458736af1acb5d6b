/*
 * Hosts three WCF services on local named pipes: a framework service for test lists and history, a
 * sessions service, and a UI control service. Start opens them in a fixed order (framework, then
 * sessions, then UI), each through a retry wrapper that discards failures, so Start returns even
 * if a host never opens. The hosts are kept in static fields that Stop later closes, so Stop
 * expects Start to have run first.
 */
using SureCheckServer.Packets;
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace SureCheck.WcfService
{
    public class WcfService
    {
        static ServiceHost frameworkHost;
        static ServiceHost sessionsHost;
        static ServiceHost uiHost;
        /// <summary>
        /// With the loop condition attempts &lt;= numberOfAttempts, a value of 1 allows two
        /// tries: the first failure leaves attempts at 1 and loops, and the second leaves it at 2
        /// and stops.
        /// </summary>
        static int numberOfAttempts = 1;

        /// <summary>
        /// Hands back a client's channel, first replacing it from the factory when a failed call
        /// left it faulted, so later calls can go through.
        /// </summary>
        internal static T Usable<T>(ChannelFactory<T> factory, ref T channel) =>
            ((ICommunicationObject)channel).State == CommunicationState.Faulted ? (channel = factory.CreateChannel()) : channel;

        public static void Start()
        {
            TryStartFrameworkService();
            TryStartSessionsService();
            TryStartUIService();
        }

        public static void Stop()
        {
            frameworkHost.Close();
            sessionsHost.Close();
            uiHost.Close();
        }

        static void TryStartFrameworkService()
        {
            int attempts = 0;
            do
            {
                try
                {
                    ++attempts;
                    StartFrameworkService();
                    break;
                }
                catch (Exception e)
                {
                    // Waits 2 seconds after every failure, including the last, so a host that
                    // never opens delays Start by about 4 seconds; the exception itself is
                    // discarded.
                    Task.Delay(2000).Wait();
                }
            }
            while (attempts <= numberOfAttempts);
        }

        static void TryStartUIService()
        {
            int attempts = 0;
            do
            {
                try
                {
                    ++attempts;
                    StartUIService();
                    break;
                }
                catch (Exception e)
                {
                    Task.Delay(2000).Wait();
                }
            }
            while (attempts <= numberOfAttempts);
        }

        static void TryStartSessionsService()
        {
            int attempts = 0;
            do
            {
                try
                {
                    ++attempts;
                    StartSessionsService();
                    break;
                }
                catch (Exception e)
                {
                    Task.Delay(2000).Wait();
                }
            }
            while (attempts <= numberOfAttempts);
        }

        static void StartFrameworkService()
        {
            frameworkHost = new ServiceHost(typeof(FrameworkService),
                   new Uri("net.pipe://localhost"));
            frameworkHost.AddServiceEndpoint(typeof(IFrameworkService),
                  new NetNamedPipeBinding(), "PipeFramework");
            // If Open throws, frameworkHost still holds the unopened host, and a retry replaces it
            // with a newly built one.
            frameworkHost.Open();
        }

        static void StartSessionsService()
        {
            sessionsHost = new ServiceHost(typeof(SessionsService),
                   new Uri("net.pipe://localhost"));
            sessionsHost.AddServiceEndpoint(typeof(ISessionsService),
                  new NetNamedPipeBinding(), "PipeSessions");
            sessionsHost.Open();
        }

        static void StartUIService()
        {
            uiHost = new ServiceHost(typeof(UIService),
                   new Uri("net.pipe://localhost"));
            uiHost.AddServiceEndpoint(typeof(IUIService),
                  new NetNamedPipeBinding(), "PipeUI");
            uiHost.Open();
        }
    }
    
    [ServiceContract]
    public interface IFrameworkService
    {
        [OperationContract]
        System.Collections.Generic.IEnumerable<string> GetSupportedTests();

        [OperationContract]
        string GetHistory(string startTime);
    }

    [ServiceContract]
    public interface ISessionsService
    {
        [OperationContract]
        System.Collections.Generic.IEnumerable<Models.SessionModel> GetSessions();

        [OperationContract]
        Models.SessionModel Get(string id);

        /// <summary>
        /// The defaults for sessionId and launchPoint are C# optional values and apply only to
        /// callers compiled against this interface.
        /// </summary>
        [OperationContract]
        Models.SessionModel Post(System.Collections.Generic.IEnumerable<ToolFrameworkPackage.ToolStatus> tests, string sessionId = null, int launchPoint = 0);
    }

    [ServiceContract]
    public interface IUIService
    {
        [OperationContract]
        void ShowUI();

        [OperationContract]
        void HideUI();

        [OperationContract]
        void Kill();
    }
}
