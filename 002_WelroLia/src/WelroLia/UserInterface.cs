/*
 * Runs the program's startup and shutdown. The constructor creates the shared ToolFramework,
 * starts tool discovery, connects the loggers to its history, creates Settings, changes registry
 * values and process priority, and queues tool loading on the UI dispatcher. LoadTools waits for
 * discovery before it loads tools, and it sets ToolsAreLoaded last; WaitForAllToolsToBeLoaded
 * polls that flag. The static ToolFramework, Settings, DiscoveryTask and flow-direction event are
 * shared by all callers and are replaced whenever another instance is constructed. Dispose undoes
 * the startup registry changes by removing the browser emulation entry and restoring the saved
 * desktop value.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Media;
using WelroLia.Security;
using Interfaces;
using ToolFrameworkPackage;
using ExceptionEventArgs = ToolFrameworkPackage.ExceptionEventArgs;
using IToolContext = ToolFrameworkPackage.IToolContext;
using SureCheck.WcfService;

namespace WelroLia
{
    /// <summary>
    /// The constructor reads Application.Current.Dispatcher, so an instance can only be created
    /// while a WPF Application exists.
    /// </summary>
    public class UserInterface : IUserInterface, IDisposable
    {
        /// <summary>
        /// Both constants are passed together to SystemInfo.Instance.SetProjectInfo in the
        /// constructor.
        /// </summary>
        const string PROJECT_START_DATE = "02/18/2017";
        const int PROJECT_SPRINT_DURATION_IN_DAYS = 14;
        /// <summary>
        /// Holds the desktop value read before CancelDesktop runs in the constructor; Dispose
        /// writes it back with SetDesktop.
        /// </summary>
        private string desktopkey;

        /// <summary>
        /// Computed once per instance from the running executable's main module. It names the
        /// browser emulation registry entry that is written at startup and removed in Dispose.
        /// </summary>
        private readonly string currentProcessFileName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);

        /// <summary>
        /// Started in the constructor and awaited by LoadTools, so tools are loaded only after
        /// discovery has finished.
        /// </summary>
        static Task DiscoveryTask { get; set; }

        /// <summary>
        /// The tool framework object
        /// </summary>
        public static ToolFramework ToolFramework { get; private set; }

        /// <summary>
        /// The settings object
        /// </summary>
        public static Settings Settings { get; private set; }   

        /// <summary>
        /// Set to true only at the end of LoadTools, and WaitForAllToolsToBeLoaded polls it.
        /// </summary>
        public static bool ToolsAreLoaded = false;

        private Microsoft.AspNetCore.Hosting.IWebHost webHost;

        /// <summary>
        /// <internal>Initializes a new instance of the <see cref="UserInterface"/> class</internal>
        /// </summary>
        public UserInterface()
        {
            HttpSecurity.ChangeUserAgent();
            DorlabexRegistry.SetVersion(SystemInfo.Instance.ApplicationVersion.ToString());
            DorlabexRegistry.SetCurrentUserSoftwareMicrosoftNarratorInteractionMouse(1);
            DorlabexRegistry.SetCurrentUserSoftwareMicrosoftNarratorCoupleNarratorCursorMouse(1);

            SystemInfo.Instance.SetProjectInfo(PROJECT_START_DATE, PROJECT_SPRINT_DURATION_IN_DAYS);

            // Must be created first, because discovery, every logger, History and Settings below
            // read its Platform, CSOSession or ToolLoader.
            ToolFramework = new ToolFramework(SystemInfo.Instance.Platform, Director.Instance, SystemInfo.Instance);

            // kick off the tool discovery operation
            UserInterface.DiscoveryTask = Director.Instance.InitializeDiscovery(ToolFramework);

            // The Select over ToolContextDictionary.Values is deferred, so the HTML logger sees
            // whatever tool contexts exist each time it enumerates the sequence, not only those
            // present at this point.
            List<ILogWriter> logWriters = new List<ILogWriter>
            {
                new HTMLLogger(ToolFramework.Platform, SystemInfo.Instance, SystemInfo.Instance, ToolFramework.ToolLoader.ToolContextDictionary.Values.Select(s => s.Tool)),
                new CEEmentLogger(ToolFramework.Platform, SystemInfo.Instance, SystemInfo.Instance, ToolFramework.CSOSession),
                new TelemetryLogger(ToolFramework.Platform, SystemInfo.Instance, SystemInfo.Instance, ToolFramework.CSOSession),
                new RecordLogger(ToolFramework.Platform, SystemInfo.Instance, SystemInfo.Instance, ToolFramework.CSOSession),
                new MonitoringLogger()
            };
            // History is assigned only after the writer list exists, because the writers are
            // passed to it at construction.
            ToolFramework.History = new History2(ToolFramework.Platform, SystemInfo.Instance, ToolFramework, ToolFramework.CSOSession, logWriters);
          
            
            // Must be set before LoadTools runs, because LoadTools reads RepairMode and
            // SearchPaths from it; queuing LoadTools later in this constructor keeps that order.
            Settings = Settings.Create(ToolFramework.Platform, ToolFramework.CSOSession);

            // Writes this executable's emulation mode from GetBrowserEmulationMode, unless the
            // host is devenv.exe or XDesProc.exe.
            SetBrowserFeatureControl();
            // Raises the priority of the whole process; nothing here lowers it again.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.High;
            ToolFramework.ExceptionRaised.Subscribe(ToolFramework_ExceptionRaised);
            // Saving the desktop background image

            desktopkey = DorlabexRegistry.GetDesktop();
            // The value read on the previous line is kept in desktopkey so that Dispose can
            // restore it.
            DorlabexRegistry.CancelDesktop();

            // The restore runs only when storage is present; otherwise startup continues without
            // it.
            if (ToolFramework.NonVolatileStorageExists)
            {
                ToolFramework.RestoreNonVolatileStorage();
            }

            TelemetryLogger.RaiseEvent();

            // InvokeAsync queues LoadTools on the UI dispatcher and returns at once, so the
            // constructor does not wait for tools; code that needs them calls
            // WaitForAllToolsToBeLoaded.
            Application.Current.Dispatcher.InvokeAsync(async () => await LoadTools());

            // The returned task is not awaited, so the WCF service starts without waiting for
            // telemetry initialization.
            Task.Run(() =>
            {
               Telemetry.Initialize();
            });
            WcfService.Start();
            webHost = WebApiHost.Start(ToolFramework, Director.Instance, Settings, SystemInfo.Instance, SystemInfo.Instance,
                () => Application.Current.Dispatcher.Invoke(() => Application.Current.MainWindow as IMainWindow), this);
        }

        /// <summary>   Waiting for all tools to load.  </summary>
        public static async Task WaitForAllToolsToBeLoaded()
        {
            // Polls once a second, so it can return up to about a second after LoadTools sets the
            // flag.
            while (!ToolsAreLoaded)
            {
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Loads all Tools
        /// </summary>
        private async Task LoadTools()
        {
            // Discovery and the default load run only while the flag is false; a repeated call
            // goes straight to the repair-mode check.
            try
            {
                if (!ToolsAreLoaded)
                {
                    // Director.Tools is read only after discovery has completed.
                    await DiscoveryTask;
                    await UserInterface.ToolFramework.ToolLoader.Load(UserInterface.ToolFramework.Director.Tools);
                }

                // In repair mode, tools are also loaded from Settings.SearchPaths after the
                // discovered tools, on every call.
                if (UserInterface.Settings.RepairMode)
                {
                    await UserInterface.ToolFramework.ToolLoader.Load(UserInterface.Settings.SearchPaths);
                }
            }
            catch (Exception e)
            {
                // A failed discovery or load is reported through the framework, and the waiters
                // still resume below instead of waiting forever.
                ToolFramework.FireExceptionRaised("UserInterface", e.Message);
            }

            // Set last, so waiters resume only after both the discovered load and the repair-mode
            // load have finished or failed.
            ToolsAreLoaded = true;
          
        }

        /// <summary>
        /// Determines whether the system is supported system.
        /// </summary>
        /// <returns></returns>
        public static bool SystemIsNotSupported()
        {
            // Returns false on every call, so no system is reported as unsupported.
            return false;
        }

        /// <summary>
        /// Determines whether the version is not supported
        /// </summary>
        public static bool VersionIsNotSupported()
        {
            // For example, a browser major version of 9 maps to 9000, which is at most 10000, so
            // the version counts as unsupported; version 11 or any unlisted value maps to 11000
            // and passes.
            return GetBrowserEmulationMode() <= 10000;
        }


        /// <summary>
        /// determines if user is administrator
        /// </summary>
        /// <returns></returns>
        /// http://stackoverflow.com/questions/23017132/check-current-user-administrator-or-not
        public static bool UserIsAdministrator()
        {
            // Any exception while reading the identity or checking the role gives false instead of
            // propagating.
            try
            {
                WindowsIdentity id = WindowsIdentity.GetCurrent();
                if (id == null) return false;

                WindowsPrincipal principal = new WindowsPrincipal(id);
                // Tests membership in the built-in Administrators group through its well-known
                // SID, which does not depend on the localized group name.
                var sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                return principal.IsInRole(sid);
            }
            catch (Exception)
            {

                return false;
            }
        }


        /// <summary>
        /// Forwards to the static ToolFramework, so it works only after a UserInterface has been
        /// constructed.
        /// </summary>
        public static void Cancel(string msg = null)
        {
            ToolFramework.Cancel(msg);
        }

        private void ToolFramework_ExceptionRaised(ExceptionEventArgs e)
        {

        }

        /// <summary>
        /// This method changes the browser feature control to the latest version to prevent script based program failures.
        /// </summary>
        private void SetBrowserFeatureControl()
        {
            // Case-insensitive match on the host executable name; when it matches, no registry
            // entry is written.
            if(string.Compare(currentProcessFileName, "devenv.exe", true) == 0 || string.Compare(currentProcessFileName, "XDesProc.exe", true) == 0)
            {
                return;
            }

            DorlabexRegistry.SetBrowserFeatureControl(currentProcessFileName, GetBrowserEmulationMode());
        }

        private static uint GetBrowserEmulationMode()
        {
            // Only major versions 7 to 10 are mapped; every other value, including 11 or anything
            // below 7, keeps the default of 11000.
            int  browserVersion = DorlabexRegistry.GetBrowserVersion();
            uint mode           = 11000; // Internet Explorer 11. Webpages containing standards-based !DOCTYPE directives are displayed in IE11 Standards mode.

            switch (browserVersion)
            {
                case 7:
                    mode = 7000; // Windows Internet Explorer 7
                    break;
                case 8:
                    mode = 8000; // Windows Internet Explorer 8
                    break;
                case 9:
                    mode = 9000; // Windows Internet Explorer 9. Webpages containing standards-based !DOCTYPE directives are displayed in IE9 mode.
                    break;
                case 10:
                    mode = 10000; // Internet Explorer 10.
                    break;
            }

            return mode;
        }

        /// <summary>
        /// Shows the warning only when the power line status is Offline; Online and Unknown show
        /// nothing. ShowDialog blocks the caller until the dialog closes.
        /// </summary>
        public void BatteryCheck()
        {

            if (SystemParameters.PowerLineStatus == PowerLineStatus.Offline)
            {
                BatteryWarn battery = new BatteryWarn(Director.Instance);
                
                battery.ShowDialog();
            }
        }

        /// <summary>
        /// For the localization of direction, exception window settings
        /// </summary>
        private static EventHandler<FlowDirection> FlowDirectionEvent;

        /// <summary>
        /// For the localization of direction, exception window settings
        /// </summary>
        public static event EventHandler<FlowDirection> WindowFlowDirection
        {
            // The backing delegate is static, so a subscription outlives any single UserInterface
            // instance and stays until it is removed.
            add { FlowDirectionEvent += value; }
            remove { FlowDirectionEvent -= value; }
        }
        
        /// <summary>
        /// For the localization of direction, exception window settings
        /// </summary>
        /// <param name="textFlow">TextFlowDirection - LeftToRight, RightToLeft</param>
        public void SetTextFlowDirection(TextFlowDirection textFlow)
        {
            try
            {
                FlowDirection flow;

                // Only the two defined values are mapped; any other value throws and is reported
                // by the catch below.
                if (textFlow == Interfaces.TextFlowDirection.LeftToRight)
                {
                    flow = FlowDirection.LeftToRight;
                }
                else if (textFlow == Interfaces.TextFlowDirection.RightToLeft)
                {
                    flow = FlowDirection.RightToLeft;
                }
                else
                {
                    throw new Exception("Failed to set the text flow direction value.");
                }
               
                // Subscribers are notified before the three static window setters run; if a
                // subscriber throws, the later setters are skipped and the error is reported.
                FlowDirectionEvent?.Invoke(this, flow);
                CheckStartupEnvironment.SetFlowDirection(flow);
                BatteryWarn.SetFlowDirection(flow);
                ExceptionWindow.SetFlowDirection(flow);
            }
            catch (Exception e)
            {
                // Errors are reported through the framework with a source name and the message
                // instead of being rethrown.
                ToolFramework.FireExceptionRaised("UserInterface", e.Message);
            }

        }

        public void Dispose()
        {
            webHost?.Dispose();
            // Uses the same process file name as SetBrowserFeatureControl, so the entry removed is
            // the one written at startup.
            DorlabexRegistry.CleanUpBrowserFeatureControlKey(currentProcessFileName);
            // Writes back the desktop value saved in the constructor.
            DorlabexRegistry.SetDesktop(desktopkey);
        }

    }

}
