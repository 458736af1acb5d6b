/*
 * Forwards show, hide and kill requests from the pipe server to a UIController built from the main
 * window and the user interface. The constructor also hands that controller to
 * PipeRequest.AsLocalAgent. Each public method makes exactly one controller call and returns
 * nothing.
 */
using SureCheck.Controllers;
using Interfaces;
using WelroLia;

namespace SureCheckServer.Packets
{
    public class PipeServerUI
    {
        IMainWindow mainWindow;
        IUserInterface userInterface;
        UIController controller;

        public PipeServerUI(IMainWindow mainWindow, IUserInterface userInterface)
        {
            this.mainWindow = mainWindow;
            this.userInterface = userInterface;
            this.controller = new UIController(mainWindow, userInterface);
            PipeRequest.AsLocalAgent(controller);
        }
        public void ShowUI()
        {
            controller.ShowUserInterface();
        }
        public void HideUI()
        {
            controller.HideUserInterface();
        }
        public void Kill()
        {
            controller.Kill();
        }
    }
}
