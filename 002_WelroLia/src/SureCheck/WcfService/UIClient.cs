/*
 * Sends show, hide and kill requests over the UI named pipe to the instance hosting the UI
 * service; App uses it from a later launch to control the running one. One proxy, created at type
 * initialization, is shared by all calls and replaced when a failed call leaves it faulted.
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
        static IUIService pipeProxy => WcfService.Usable(pipeFactory, ref channel);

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
