/*
 * Runs the startup sequence of the diagnostics program. CheckRun first gates the process on
 * signature, install path, command line, OCF consent, Windows readiness, system and browser
 * support and administrator rights, and ends the process on the first failure. Application_Startup
 * then handles the one-shot modes (notification dialogs and URL protocol registration), each of
 * which exits at once. Otherwise it starts monitoring and branches on the named semaphore created
 * in the static constructor. The first instance, or one launched with LaunchUI, loads the tools,
 * builds the main window on the dispatcher and may run requested tests before exiting; a later
 * instance runs tests itself or forwards show, hide or kill over the UI pipe.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using Interfaces;
using Microsoft.Win32;
using ToolFrameworkPackage;
using EventLoggerInstanceId = WelroLia.EventLoggerInstanceId;
using Path = System.IO.Path;

namespace SureCheck
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Read from the assembly title during type initialization; used in the OCF consent prompt
        /// and in its log messages.
        /// </summary>
        static string applicationName = GetAppTitle();

        /// <summary>
        /// Named after the process, so every copy of this executable opens the same system-wide
        /// semaphore; it is kept in a static field for the life of the process and is never waited
        /// on or released here, acting only as a marker that an instance exists.
        /// </summary>
        static readonly System.Threading.Semaphore singleInstanceWatcher;

        /// <summary>
        /// True only in the process that created the semaphore; a later launch sees false and
        /// forwards its request instead of building a second UI.
        /// </summary>
        static bool createdNew;

        /// <summary>
        /// Created at type load from an image path relative to the application; shown only when the
        /// UI is going to be visible.
        /// </summary>
        static SplashScreen splashScreen = new SplashScreen(@"Resources\SplashImg.png");

        /// <summary>
        /// Static initializers run in text order before the static constructor body, so this is
        /// already set when the semaphore name is taken from it.
        /// </summary>
        static Process current = Process.GetCurrentProcess();

        /// <summary>
        /// Event log name shared by the three logging helpers; logSource is the source for the
        /// startup entry and for every error entry.
        /// </summary>
        static string logName = "HP Diagnostics";
        static string logSource = "Start";

        /// <summary>
        /// Set only in the branch that builds the UI; stays null in instances that forward requests
        /// or exit early.
        /// </summary>
        static WelroLia.UserInterface _userInterface;

        public static IUserInterface userInterface => _userInterface;

        static App()
        {
            // Only the createdNew flag is read from this call. Example: the first launch creates
            // the semaphore and gets true; a second launch while the first is still running opens
            // the existing one and gets false.
            singleInstanceWatcher = new System.Threading.Semaphore(0, 1, current.ProcessName, out createdNew);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Runs first, so every later branch, including the notification and protocol modes,
            // executes only in a signed, correctly installed, elevated process with a valid
            // command line; CheckRun ends the process itself on failure.
            CheckRun();
            
            // Each notification flag below waits while tests are running, shows its dialog modally
            // and then ends the process, so at most one of these modes runs and none of the later
            // setup is reached.
            if (WelroLia.CommandLine.SmartCheckError)
            {
                WelroLia.MonitorsService.WaitWhileTestsAreRunning();
                new WelroLia.NotificationWindow(
                        WelroLia.Director.Instance,
                        "NotificationSmartCheckError1", "NotificationSmartCheckError2",
                        "NotificationSmartCheckError3", "NotificationSmartCheckError4"
                        ).ShowDialog();
                Environment.Exit(0);
                return;
            }
            
            if (WelroLia.CommandLine.BatteryStatusError)
            {
                WelroLia.MonitorsService.WaitWhileTestsAreRunning();
                new WelroLia.NotificationWindow(
                        WelroLia.Director.Instance,
                        "NotificationBatteryStatusError1", "NotificationBatteryStatusError2",
                        "NotificationBatteryStatusError3", "NotificationBatteryStatusError4"
                        ).ShowDialog();
                Environment.Exit(0);
                return;
            }

            // BHM1 and BHM2 share the keys BHM00, BHM03 and BHM04 and differ only in the second
            // and third.
            if (WelroLia.CommandLine.BHM1)
            {
                WelroLia.MonitorsService.WaitWhileTestsAreRunning();
                new WelroLia.NotificationBHMWindow(
                        WelroLia.Director.Instance,
                        "BHM00", "BHM01", "BHM02", "BHM03", "BHM04"
                        ).ShowDialog();
                Environment.Exit(0);
                return;
            }

            if (WelroLia.CommandLine.BHM2)
            {
                WelroLia.MonitorsService.WaitWhileTestsAreRunning();
                new WelroLia.NotificationBHMWindow(
                        WelroLia.Director.Instance,
                        "BHM00", "BHM11", "BHM12", "BHM03", "BHM04"
                        ).ShowDialog();
                Environment.Exit(0);
                return;
            }

            if (WelroLia.CommandLine.ABO)
            {
                WelroLia.MonitorsService.WaitWhileTestsAreRunning();
                new WelroLia.NotificationABOWindow(
                        WelroLia.Director.Instance,
                        "ABO20", "ABO21", "ABO22", "ABO23", "ABO24"
                        ).ShowDialog();
                Environment.Exit(0);
                return;
            }

            if (WelroLia.CommandLine.BCF)
            {
                WelroLia.MonitorsService.WaitWhileTestsAreRunning();
                new WelroLia.NotificationBCFWindow(
                        WelroLia.Director.Instance,
                        "BCF30", "BCF31", "BCF32"
                        ).ShowDialog();
                Environment.Exit(0);
                return;
            }

            // Registering or unregistering the URL protocol also exits before any monitoring task
            // or window is created.
            if (WelroLia.CommandLine.Register)
            {
                var protocolHandlerRegistration = new WelroLia.CustomProtocol();
                protocolHandlerRegistration.RegisterUrlProtocol();
                Environment.Exit(0); return;
            }

            if (WelroLia.CommandLine.Unregister)
            {
                var protocolHandlerRegistration = new WelroLia.CustomProtocol();
                protocolHandlerRegistration.UnregisterUrlProtocol();
                Environment.Exit(0); return;
            }

            // Reached only for normal runs; the one-shot modes above have already exited.
            StartMonitoringTasks();

            // True when either the standard or the OCF command line asks for tests; RunTests then
            // checks the two separately.
            bool toolsToRun = 
                WelroLia.CommandLine.TestsToRun ||
                WelroLia.OcfCommandLine.TestsToRun;

            // A suspend cancels running work through OnPowerModeChanged.
            SystemEvents.PowerModeChanged += OnPowerModeChanged;

            // Builds the UI in the first instance, or in any instance given LaunchUI, even when
            // another instance already holds the semaphore.
            if (createdNew || WelroLia.CommandLine.LaunchUI)
            {
                // The window is built in every case but shown only without Hide, Kill or tests;
                // for example, a first launch with tests loads the tools and the window silently,
                // runs the tests and exits.
                bool showUserInterface =
                    !WelroLia.CommandLine.Hide &&
                    !toolsToRun &&
                    !WelroLia.CommandLine.Kill;

                WelroLia.HttpSecurity.SetUserAgent();

                if (showUserInterface)
                {
                    // Passing true lets WPF close the splash on its own; the explicit Close in the
                    // continuation covers the visible path once tools have loaded.
                    splashScreen.Show(true);
                }

                _userInterface = new WelroLia.UserInterface();                
                // The continuation runs off the UI thread, so creating and showing the window are
                // marshalled to the dispatcher; the two blocking Invoke calls run in order, so
                // window is assigned before Show uses it.
                WelroLia.UserInterface.WaitForAllToolsToBeLoaded().ContinueWith(r =>
                {
                    Current.Dispatcher.Invoke(() =>
                    {
                        window = new WelroLia.MainWindow(_userInterface);
                    });

                    if (showUserInterface)
                    {
                        splashScreen.Close(TimeSpan.FromSeconds(1));

                        Current.Dispatcher.Invoke(() =>
                        {
                            window.Show();
                        });
                    }
                });

                // Tests run on a pool thread after the same tool-loading wait, so startup returns
                // and the dispatcher stays free for the window continuation; with Kill alone no
                // tests run here and the process exits after the delay.
                if (toolsToRun || WelroLia.CommandLine.Kill)
                {
                    Task.Run(async () =>
                    {
                        await WelroLia.UserInterface.WaitForAllToolsToBeLoaded();

                        RunTests();

                        // SmartCheck and battery status test runs exit as soon as RunTests
                        // returns; any other run waits 5000 ms before exiting.
                        if (WelroLia.CommandLine.SmartCheckTest ||
                            WelroLia.CommandLine.BatteryStatusTest)
                        {
                            Exit0(0);
                            return;
                        }

                        await Task.Delay(5000);

                        Exit0(0);
                    });
                }
            }

            else if (toolsToRun || WelroLia.CommandLine.Kill)
            {
                // A later instance with tests or Kill runs the tests in its own process, then,
                // with Kill, asks the running instance to terminate over the UI pipe before
                // exiting.
                RunTests();
                if (WelroLia.CommandLine.Kill)
                {
                    SureCheck.WcfService.UIClient.Kill();
                }
                Exit0(1);
            }

            else
            {
                // A plain later launch only forwards show or hide to the running instance, then
                // brings that instance's window to the front.
                if (WelroLia.CommandLine.Hide)
                {
                    SureCheck.WcfService.UIClient.HideUI();
                }
                else
                {
                    SureCheck.WcfService.UIClient.ShowUI();
                }

                // Looks for another process with the same name; FirstOrDefault gives null when
                // none is found, and then nothing is restored.
                var previousProcess = Process.GetProcessesByName(current.ProcessName)
                    .FirstOrDefault(p => p.Id != current.Id);
                if (previousProcess != null) BringToFront(previousProcess);

                Exit0(3);
            }
        }

        /// <summary>
        /// Stopping the WCF service is best effort: any exception is swallowed so the process still
        /// exits, with code 0 whatever id is passed.
        /// </summary>
        static void Exit0(int id)
        {
            try
            {
                SureCheck.WcfService.WcfService.Stop();
            }
            catch {}

            Environment.Exit(0);

        }

        /// <summary>
        /// When both are requested, OCF tests run before the standard ones.
        /// </summary>
        static void RunTests()
        {
            if (WelroLia.OcfCommandLine.TestsToRun)
            {
                WelroLia.OcfTestRunner.RunTests();
            }

            if (WelroLia.CommandLine.TestsToRun)
            {
                WelroLia.TestRunner.RunTests();
            }
        }

        /// <summary>
        /// Only PowerModes.Suspend cancels; Resume and StatusChange are ignored. The message passed
        /// on reads, for example, "OnPowerModeChanged event received: Suspend".
        /// </summary>
        static void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            var message = $"OnPowerModeChanged event received: {e.Mode}";

            if (e.Mode == PowerModes.Suspend)
            {
                WelroLia.UserInterface.Cancel(message);
            }
        }

        /// <summary>
        /// Brings the other instance's main window to the foreground; Restore also un-minimizes it.
        /// </summary>
        static void BringToFront(Process process)
        {
            NativeMethods.SetForegroundWindow(process.MainWindowHandle);
            NativeMethods.ShowWindow(process.MainWindowHandle, WindowShowStyle.Restore);
        }

        /// <summary>
        /// Falls back to the given English text when the Director singleton is null or the lookup
        /// throws, so the startup error boxes have text even without localization.
        /// </summary>
        private static string GetLocalizedString(string key, string defaultValue)
        {
            try
            {
                var director = WelroLia.Director.Instance;
                return director == null ? defaultValue : director.GetLocalizedString(key);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Delegates to the WinTrust signature check on the running executable's path.
        /// </summary>
        static bool IsSigned(string executablePath)
        {
            return WelroLia.Security.WinTrust.IsTrusted(executablePath);
        }

        /// <summary>
        /// A plain StartsWith prefix test, which is case-sensitive; for example "C:\Program Files
        /// (x86)\HP\CymeTor\App.exe" passes, while the same file copied to another folder fails.
        /// The WindowsApps prefix covers packaged installs under Program Files.
        /// </summary>
        static bool IsLaunchedFromInstallationFolder(string executablePath)
        {
            if (executablePath.StartsWith(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                    "HP\\CymeTor")))
            {
                return true;
            }

            if (executablePath.StartsWith(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    "WindowsApps")))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hashes the file with MD5 and renders the 16-byte digest as 32 hex characters: "x2" gives
        /// lowercase pairs (0xAB becomes "ab"), and ToUpperInvariant turns the result to uppercase.
        /// A missing or locked file makes the FileStream constructor throw.
        /// </summary>
        static string CalculateChecksum(string filePath)
        {
            var md5Service = new MD5CryptoServiceProvider();

            using (var stream = new System.IO.FileStream(
                filePath,
                System.IO.FileMode.Open,
                System.IO.FileAccess.Read))
            {
                md5Service.ComputeHash(stream);
            }

            var checksumBuilder = new System.Text.StringBuilder();

            for (int index = 0; index < md5Service.Hash.Length; index++)
                checksumBuilder.Append(md5Service.Hash[index].ToString("x2"));

            return checksumBuilder.ToString().ToUpperInvariant();
        }

        static bool IsSameExecutable(string firstPath, string secondPath)
        {
            if (firstPath != secondPath) return false;

            var firstChecksum = CalculateChecksum(firstPath);
            var secondChecksum = CalculateChecksum(secondPath);
            if (!firstChecksum.Equals(secondChecksum)) return false;
            return true;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure ends the process with code -1, except
        /// for an OCF user declining, which exits with 0. Because the log helpers write only for
        /// administrators, failures hit by a standard user are not logged.
        /// </summary>
        static void CheckRun()
        {
            // MainModule.FileName is the full path of the running executable and is used for both
            // the signature and the location check.
            if (!IsSigned(current.MainModule.FileName))
            {
                LogEventError(
                    EventLoggerInstanceId.Security,
                    new[] { "Not Signed" });

                Environment.Exit(-1);
                return;
            }

            if (!IsLaunchedFromInstallationFolder(current.MainModule.FileName))
            {
                LogEventError(
                    EventLoggerInstanceId.Security,
                    new[] { "Running outside installation folder" });

                Environment.Exit(-1);
                return;
            }

            // Passes if either parser accepts the arguments; a bad command line is logged with the
            // arguments followed by both usage texts.
            if (WelroLia.CommandLine.Valid ||
                WelroLia.OcfCommandLine.Valid)
            {
                LogEventInformation(
                    logSource, EventLoggerInstanceId.Started,
                    new[] { string.Join(" ", Environment.GetCommandLineArgs()) }
                    );
            }
            else
            {
                LogEventError(
                    EventLoggerInstanceId.BadCommandLine,
                    new[] {
                        "Bad command line",
                        string.Join(" ", Environment.GetCommandLineArgs()),
                        "Usage:"
                    }.Concat(WelroLia.CommandLine.GetUsageData())
                     .Concat(WelroLia.OcfCommandLine.GetUsageData())
                     .ToArray()
                    );

                Environment.Exit(-1);
                return;
            }

            // Only OCF test runs ask for consent; declining logs a warning rather than an error.
            if (WelroLia.OcfCommandLine.TestsToRun) {
                if (WelroLia.OcfTestRunner.OCFUserAgreesToRunThisApplication(applicationName)) {
                    LogEventInformation(
                            source: "OCF",
                            instanceId: EventLoggerInstanceId.OcfUserAgreed,
                            messages: new[] {
                                $"OCF user agreed to execute {applicationName}",
                                string.Join(" ", Environment.GetCommandLineArgs())
                            });
                }
                else {
                    LogEventWarning(
                            source: "OCF",
                            instanceId: EventLoggerInstanceId.OcfUserDisagreed,
                            messages: new[] {
                                $"OCF user disagreed to execute {applicationName}",
                                string.Join(" ", Environment.GetCommandLineArgs())
                            }
                            );

                    Environment.Exit(0); return;
                }
            }

            // A failed probe is reported with the standard-user administrator message, before the
            // explicit elevation check further down.
            if (!WindowsEnvironmentIsReadyToRunApplication())
            {
                string infoMessage = "Administrator Privileges Required";
                string info = "CymeTor cannot run under a Standard User account. " +
                            "Please login as an administrator to perform diagnostics.";
                LogEventError(
                    EventLoggerInstanceId.AdministratorPrivilegesRequired,
                    new[] { infoMessage, info, string.Join(" ", Environment.GetCommandLineArgs()) }
                    );
                
                // Each failure box is skipped under Hide; the failure is still logged and the
                // process still exits.
                if (!WelroLia.CommandLine.Hide)
                {
                    MessageBox.Show(
                            GetLocalizedString("LIMITED_USER_1", info),
                            GetLocalizedString("AdminCheckTitle", infoMessage),
                            MessageBoxButton.OK, MessageBoxImage.None);
                }

                Environment.Exit(-1);
                return;
            }

            if (WelroLia.UserInterface.SystemIsNotSupported())
            {
                string infoMessage = "System not supported";
                string info = "Sorry for the inconvenience. " +
                              "This application does not currently support this system. " +
                              "Please check again later.";

                LogEventError(
                    EventLoggerInstanceId.SystemNotSupported,
                    new[] { infoMessage, info, string.Join(" ", Environment.GetCommandLineArgs()) }
                    );

                if (!WelroLia.CommandLine.Hide)
                {
                    MessageBox.Show(
                            GetLocalizedString("SystemSupportCheckDesc", info),
                            GetLocalizedString("SystemSupportCheckTitle", infoMessage),
                            MessageBoxButton.OK, MessageBoxImage.None);
                }

                Environment.Exit(-1);
                return;
            }
            
            if (WelroLia.UserInterface.VersionIsNotSupported())
            {
                string title = "Error message";
                string message = "This application requires Internet Explorer 11 or above. " +
                                "Please install the latest version of internet explorer web " +
                                "browser and try again.";
                LogEventError(
                    EventLoggerInstanceId.IE11Required,
                    new[] { title, message, string.Join(" ", Environment.GetCommandLineArgs()) }
                    );

                if (!WelroLia.CommandLine.Hide)
                {
                    MessageBox.Show(
                            GetLocalizedString("IEVerCheckDesc", message),
                            GetLocalizedString("ErrorMsg", title),
                            MessageBoxButton.OK, MessageBoxImage.None);
                }

                Environment.Exit(-1);
                return;
            }

            if (!WelroLia.UserInterface.UserIsAdministrator())
            {
                string infoMessage = "Administrator Privileges Required";
                string info = "CymeTor cannot run without administrator privileges. " +
                            "Please right click on CymeTor and select Run As Administrator.";
                LogEventError(
                    EventLoggerInstanceId.AdministratorPrivilegesRequired,
                    new[] { infoMessage, info, string.Join(" ", Environment.GetCommandLineArgs()) }
                    );

                if (!WelroLia.CommandLine.Hide)
                {
                    MessageBox.Show(
                            GetLocalizedString("AdminCheckDesc", info),
                            GetLocalizedString("AdminCheckTitle", infoMessage),
                            MessageBoxButton.OK, MessageBoxImage.None);
                }

                Environment.Exit(-1);
                return;
            }
        }

        /// <summary>
        /// Two probes: reading the Windows release id from the registry, and querying the raw
        /// SMBIOS table class in the root\WMI namespace. Any exception from either returns false;
        /// the query result itself is discarded.
        /// </summary>
        static bool WindowsEnvironmentIsReadyToRunApplication()
        {
            try
            {
                WelroLia.DorlabexRegistry.GetWindowsReleaseId();
            }
            catch
            {
                return false;
            }

            try
            {
                var managementScope = @"\ROOT\WMI";
                var managementQuery = @"SELECT * from MSSmBios_RawSMBiosTables";

                using (var searcher = new ManagementObjectSearcher(managementScope, managementQuery))
                {
                    searcher.Get();
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each helper creates a new EventLogger for the log and returns without writing when the
        /// user is not an administrator.
        /// </summary>
        static void LogEventInformation(string source, EventLoggerInstanceId instanceId, string[] messages)
        {
            if (!WelroLia.UserInterface.UserIsAdministrator()) return;

            var logger = new EventLogger(logName);
            logger.Information(source, (long)instanceId, messages);
        }

        static void LogEventWarning(string source, EventLoggerInstanceId instanceId, string[] messages)
        {
            if (!WelroLia.UserInterface.UserIsAdministrator()) return;

            var logger = new EventLogger(logName);
            logger.Warning(source, (long)instanceId, messages);
        }

        /// <summary>
        /// Unlike the other two helpers, errors always use logSource ("Start") as their source.
        /// </summary>
        static void LogEventError(EventLoggerInstanceId instanceId, string[] messages)
        {
            if (!WelroLia.UserInterface.UserIsAdministrator()) return;

            var logger = new EventLogger(logName);
            logger.Error(logSource, (long)instanceId, messages);
        }

        /// <summary>
        /// Falls back to a fixed title when the assembly carries no AssemblyTitleAttribute.
        /// </summary>
        static string GetAppTitle()
        {
            return ((System.Reflection.AssemblyTitleAttribute)(System.Reflection.AssemblyTitleAttribute.GetCustomAttribute(
                System.Reflection.Assembly.GetExecutingAssembly(),
                typeof(System.Reflection.AssemblyTitleAttribute),
                false)) ?? new System.Reflection.AssemblyTitleAttribute("HP PC Hardware Diagnostics Windows")).Title;
        }

        /// <summary>
        /// Creates the monitoring service and its tasks; the service object itself is not kept.
        /// </summary>
        void StartMonitoringTasks()
        {
            var monitor = new WelroLia.MonitorsService();
            monitor.CreateTasks();
        }

        /// <summary>
        /// Assigned on the dispatcher thread inside the tool-loading continuation, so it is null
        /// until the tools have loaded.
        /// </summary>
        public static WelroLia.MainWindow window;

        /// <summary>
        /// user32 imports used to bring an already running instance to the front.
        /// </summary>
        private static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("User32.dll")]
            internal static extern bool SetForegroundWindow(IntPtr hWnd);

            [System.Runtime.InteropServices.DllImport("User32.dll")]
            internal static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);
        }

        /// <summary>
        /// Mirrors the Win32 SW_* values passed to ShowWindow; Maximize and ShowMaximized share the
        /// value 3.
        /// </summary>
        private enum WindowShowStyle : uint
        {
            /// <summary>Hides the window and activates another window.</summary>
            /// <remarks>See SW_HIDE</remarks>
            Hide = 0,

            /// <summary>Activates and displays a window. If the window is minimized or 
            /// maximized, the system restores it to its original size and position.
            /// An application should specify this flag when displaying the window 
            /// for the first time.</summary>
            /// <remarks>See SW_SHOWNORMAL</remarks>
            ShowNormal = 1,

            /// <summary>Activates the window and displays it as a minimized window.</summary>
            /// <remarks>See SW_SHOWMINIMIZED</remarks>
            ShowMinimized = 2,

            /// <summary>Activates the window and displays it as a maximized window.</summary>       
            /// <remarks>See SW_SHOWMAXIMIZED</remarks>
            ShowMaximized = 3,

            /// <summary>Maximizes the specified window.</summary>
            /// <remarks>See SW_MAXIMIZE</remarks>
            Maximize = 3,

            /// <summary>Displays a window in its most recent size and position. This value 
            /// is similar to <see cref="Win32.ShowWindowCommands.Normal"/>, except 
            /// the window is not activated.</summary>
            /// <remarks>See SW_SHOWNOACTIVATE</remarks>
            ShowNormalNoActivate = 4,

            /// <summary>Activates the window and displays it in its current size and position.</summary> 
            /// <remarks>See SW_SHOW</remarks>
            Show = 5,

            /// <summary>Minimizes the specified window and activates the next top-level 
            /// window in the Z order.</summary>
            /// <remarks>See SW_MINIMIZE</remarks>
            Minimize = 6,

            /// <summary>Displays the window as a minimized window. This value is similar to
            /// <see cref="Win32.ShowWindowCommands.ShowMinimized"/>, except the 
            /// window is not activated.</summary>
            /// <remarks>See SW_SHOWMINNOACTIVE</remarks>
            ShowMinNoActivate = 7,

            /// <summary>Displays the window in its current size and position. This value is 
            /// similar to <see cref="Win32.ShowWindowCommand.Show"/>, except the 
            /// window is not activated.</summary>
            /// <remarks>See SW_SHOWNA</remarks>
            ShowNoActivate = 8,

            /// <summary>Activates and displays the window. If the window is minimized or 
            /// maximized, the system restores it to its original size and position. 
            /// An application should specify this flag when restoring a minimized window.</summary>
            /// <remarks>See SW_RESTORE</remarks>
            Restore = 9,

            /// <summary>Sets the show state based on the SW_* value specified in the 
            /// STARTUPINFO structure passed to the CreateProcess function by the program 
            /// that started the application.</summary>
            /// <remarks>See SW_SHOWDEFAULT</remarks>
            ShowDefault = 10,

            /// <summary>Windows 2000/XP: Minimizes a window, even if the thread 
            /// that owns the window is not responding. This flag should only be 
            /// used when minimizing windows from a different thread.</summary>
            /// <remarks>See SW_FORCEMINIMIZE</remarks>
            ForceMinimized = 11
        }
    }
}
