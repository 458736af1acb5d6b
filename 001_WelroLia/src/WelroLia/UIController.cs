using WelroLia;
using Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using System.Windows;

namespace WelroLia
{
    /// <summary>
    /// Every response is marked no-store, so a repeated command always reaches the controller
    /// instead of being answered from a cache.
    /// </summary>
    [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
    public class UIController : Controller
    {
        private IMainWindow mainWindow;
        private IUserInterface userInterface;

        /// <summary>
        /// Both dependencies come from the host's service container; the controller keeps them for
        /// the request it serves.
        /// </summary>
        public UIController(IMainWindow mainWindow, IUserInterface userInterface)
        {
            this.mainWindow = mainWindow;
            this.userInterface = userInterface;
        }

        [HttpPut("api/zoomin")]
        public async Task PutZoomIn()
        {
            // Requests whose User-Agent does not match the stored session agent return without
            // touching the window.
            if (!HttpSecurity.Authorized(HttpContext))
                return;
            await DispatchIfNecessaryAsync(() =>
            {
                mainWindow.IncreaseSize();
            });
        }

        [HttpPut("api/zoomout")]
        public async Task PutZoomOut()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return;
            await DispatchIfNecessaryAsync(() =>
            {
                mainWindow.DecreaseSize();
            });
        }

        [HttpPut("api/fullscreen")]
        public async Task<bool> PutFullScreen()
        {
            // An unauthorized caller gets false, the same value the client would see for any
            // refused command.
            if (!HttpSecurity.Authorized(HttpContext))
                return false;
            await DispatchIfNecessaryAsync(() =>
            {
                mainWindow.FullScreen();
            });
            // Allow time for the window to go full screen
            await Task.Delay(1000);
            return true;
        }

        [HttpPut("api/restoredown")]
        public async Task<bool> PutRestoreDown()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return false;
            await DispatchIfNecessaryAsync(() =>
            {
                mainWindow.RestoreDown();
            });
            return true;
        }

        /// <summary>
        /// The body is bound to TextFlowDirection by the MVC input formatter before the
        /// authorization check runs.
        /// </summary>
        [HttpPut("api/flowDirection")]
        public async Task<bool> SetTextFlowDirection([FromBody] TextFlowDirection dir)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return false;
            await DispatchIfNecessaryAsync(() =>
            {
                userInterface.SetTextFlowDirection(dir);
            });
            return true;
        }

        [HttpPut("api/redrawoverlay")]
        public void RedrawOverlay()
        {
            HttpSecurity.Authorized(HttpContext);
        }

        [HttpPut("api/showui")]
        public void ShowUserInterface()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return;
            mainWindow.ShowUI();
        }

        [HttpPut("api/hideui")]
        public void HideUserInterface()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return;
            mainWindow.HideUI();
        }

        [HttpPut("api/shutdown")]
        public async Task Shutdown()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return;
            await DispatchIfNecessaryAsync(() =>
            {
                mainWindow.ShutDown();
            });
        }

        [HttpPut("api/kill")]
        public void Kill()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return;
            mainWindow.ShutdownApplication();
        }

        [HttpPut("api/exportlogs")]
        public void ExportLogs()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return;
            mainWindow.ExportLogs();
        }

        /// <summary>
        /// Window calls are marshalled with Application.Current.Dispatcher when the caller is off
        /// the UI thread; awaiting InvokeAsync waits until the action has finished.
        /// </summary>
        private static async Task DispatchIfNecessaryAsync(System.Action action)
        {
            if (Application.Current.Dispatcher.CheckAccess())
                await Task.Run(action);
            else
                await Application.Current.Dispatcher.InvokeAsync(action);
        }
    }
}
