/*
 * Lets other local programs show, hide or end the diagnostics window by passing each call to a
 * PipeServerUI. That PipeServerUI is built from the application's main window and
 * App.userInterface.
 */
using Interfaces;
using SureCheck;
using SureCheck.WcfService;
using System.ServiceModel;
using System.Windows;

namespace SureCheckServer.Packets
{
    public class UIService : IUIService
    {
        private PipeServerUI service;

        public UIService()
        {
            // The as cast yields null when the main window does not implement IMainWindow, and
            // that null is handed on unchanged.
            IMainWindow mainWindow = App.Current.MainWindow as IMainWindow;
            service = new PipeServerUI(mainWindow, App.userInterface);
        }

        public void ShowUI()
        {
            service.ShowUI();
        }

        public void HideUI()
        {
            service.HideUI();
        }

        public void Kill()
        {
            service.Kill();
        }
    }
}
