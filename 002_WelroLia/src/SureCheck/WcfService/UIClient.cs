/*
 * Sends show, hide and kill requests over the UI named pipe to the instance hosting the UI
 * service; App uses it from a later launch to control the running one. One proxy, created at type
 * initialization, is shared by all calls.
 */
using System.ServiceModel;

namespace SureCheck.WcfService
{
    public class UIClient
    {
        static ChannelFactory<IUIService> pipeFactory =
            new ChannelFactory<IUIService>(
                new NetNamedPipeBinding(),
                new EndpointAddress("net.pipe://localhost/PipeUI"));

        static IUIService channel = pipeFactory.CreateChannel();

        /// <summary>
        /// A channel that a failed call left faulted is replaced, so later calls can go through.
        /// </summary>
        static IUIService pipeProxy => ((ICommunicationObject)channel).State == CommunicationState.Faulted
            ? (channel = pipeFactory.CreateChannel())
            : channel;

        public static void ShowUI()
        {
            pipeProxy.ShowUI();
        }

        public static void HideUI()
        {
            pipeProxy.HideUI();
        }

        public static void Kill()
        {
            pipeProxy.Kill();
        }
    }
}
