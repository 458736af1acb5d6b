/*
 * Hosts one embedded browser whose page is built from embedded resources, and connects it to the
 * test framework in both directions. On Loaded, a scripting API object is created once, its full
 * screen, restore, text direction, zoom and property-update events are hooked, and index.html is
 * written to a temp file with the CSS and JS bundles inlined, then opened. Framework test-data and
 * result-prompt events are moved to the UI thread and pushed into the page by calling named global
 * script functions with lowercase-keyed JSON. Closing the window is cancelled and becomes a
 * shutdown dialog; confirming it cancels tests and polls once a second until tools finish or the
 * countdown runs out. ExportLogs copies the session's log folder to a chosen folder and adds HTML
 * and JSON dumps of the test history.
 */
using Interfaces;
using mshtml;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Threading;
using ToolFrameworkPackage;
using SureCheckComServer;
using Assembly = System.Reflection.Assembly;

namespace WelroLia {

    /// <summary>
    ///     This is main WelroLia UI window
    /// </summary>
    public partial class MainWindow : Window, IMainWindow, IWindowProperty, IDisposable {

        #region Private Members

        private static string logname = "Hardware Diagnostics";
        private static string notificationSource = "Notification";
        /// <summary>
        /// Captures SynchronizationContext.Current while the window is being constructed, so the
        /// window must be created on the UI thread for ObserveOn(uiThread) to deliver there.
        /// </summary>
        private readonly SynchronizationContextScheduler uiThread = new SynchronizationContextScheduler(SynchronizationContext.Current);
        /// <summary>
        /// Holds the shutdown dialog only while Shutdown is running; it is set back to null
        /// afterwards.
        /// </summary>
        private Shuttingdown shutdown;
        /// <summary>
        /// Window state saved when entering full screen and put back by RestoreDown; until then it
        /// holds the enum default, Normal.
        /// </summary>
        private WindowState recentWindowState;
        private DispatcherTimer _timer;
        private bool startMinimized;
        /// <summary>
        /// Stays null until LoadBrowser runs; a non-null value makes later LoadBrowser calls return
        /// at once.
        /// </summary>
        private SureCheckComServer.Api api;
        /// <summary>
        /// Path of the temp page built by NavigateToMainHtmlPage; HtmlPageLoaded deletes that file
        /// after the first load.
        /// </summary>
        private string indexHtmlFile;
        private Stream htmlStream;

        private ToolFrameworkPackage.ToolFramework Framework { get; }

        private Settings Settings { get; }

        #endregion

        #region IWindowProperty members 

        double IWindowProperty.Top => Top;

        double IWindowProperty.Left => Left;

        double IWindowProperty.ActualHeight => ActualHeight;

        double IWindowProperty.ActualWidth => ActualWidth;

        FlowDirection IWindowProperty.FlowDirection => FlowDirection;

        #endregion 

        #region Constructor

        /// <summary>
        /// Framework and settings are read from UserInterface's static properties here, while the
        /// other constructor takes them as arguments.
        /// </summary>
        public MainWindow(UserInterface userInterface, bool isVisible = false) {
            Framework = UserInterface.ToolFramework;
            Settings = UserInterface.Settings;
            PreviewKeyDown += MainWindow_PreviewKeyDown;
            InitializeComponent();
        }

        public MainWindow(ToolFrameworkPackage.ToolFramework framework, Settings settings, bool isVisible = true) {
            startMinimized = !isVisible;
            Framework = framework;
            Settings = settings;
            PreviewKeyDown += MainWindow_PreviewKeyDown;
            InitializeComponent();
        }

        #endregion

        #region IWindowProperty methods 

        /// <summary>
        /// The window drops to Normal before the border and resize grip are removed, then maximizes
        /// again, so the maximized bounds are applied to the borderless window.
        /// </summary>
        public void FullScreen() {
            if (WindowState != WindowState.Maximized) {
                recentWindowState = WindowState;
            }
            WindowState = WindowState.Normal;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Returns to the state saved by the last FullScreen, or to Normal if full screen was never
        /// entered.
        /// </summary>
        public void RestoreDown() {
            WindowStyle = WindowStyle.SingleBorderWindow;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            WindowState = recentWindowState;
        }

        /// <summary>
        /// Each call adds 80 wide and 60 high, so 800x600 becomes 880x660; DecreaseSize takes the
        /// same amounts away.
        /// </summary>
        public void IncreaseSize() {
            Height += 60;
            Width += 80;
        }

        public void DecreaseSize() {
            Height -= 60;
            Width -= 80;
        }

        #endregion

        #region Event handlers 

        /// <summary>
        /// Marking the preview event handled stops Ctrl+plus or Ctrl+minus, on either the main keys
        /// or the numpad, from reaching the browser. The modifier test is an exact match, so
        /// Ctrl+Alt+plus still passes through.
        /// </summary>
        private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift)) {
                if (e.Key == Key.OemPlus || e.Key == Key.Add || e.Key == Key.OemMinus || e.Key == Key.Subtract) {
                    e.Handled = true;
                }
            }
        }

        #region Window events

        /// <summary>
        /// Initialized fires during InitializeComponent, before Loaded, so these subscriptions
        /// exist before the page does. Any InvokeScript failure in that gap is caught in
        /// SendEventToFrontEnd.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e) {
            Title = "PC Hardware Diagnostics Windows " + SystemInfo.Instance.ApplicationVersion.ToString();
            UserInterface.WindowFlowDirection += (flowSender, direction) => { FlowDirection = direction; };
            // ObserveOn moves each event onto the UI thread, because InvokeScript has to run on
            // the browser's thread.
            Framework.TestDataReceivedEvent
                .ObserveOn(uiThread)
                .Subscribe(s => { SendEventToFrontEnd("invokeHdwListener", s.Sender, s.Data); });

            Framework.FireTestResultPromptEvent
                .ObserveOn(uiThread)
                .Subscribe(s => { SendEventToFrontEnd("invokeTestResultPromptListener", s.Sender, s.Data); });
        }

        /// <summary>
        /// ShowDialog blocks until the dialog closes, and the app only shuts down if the dialog set
        /// ShutdownApplication. The field is cleared so the next call builds a new dialog, since a
        /// closed WPF window cannot be shown again.
        /// </summary>
        internal void Shutdown() {
            if (shutdown == null) {
                shutdown = new Shuttingdown(Director.Instance, this) {
                    Owner = this
                };
            }
            shutdown.ShowDialog();
            if (shutdown.ShutdownApplication) {
                ShutdownApplication();
            }

            shutdown = null;
        }

        /// <summary>
        /// Closing is always cancelled. The dialog is queued with InvokeAsync so it opens after
        /// this event returns, and the process ends through Application.Current.Shutdown in
        /// ShutdownApplication.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            e.Cancel = true;
            Application.Current.Dispatcher.InvokeAsync(() => {
                Shutdown();
            });
        }

        #endregion 

        #region Toolbar buttons actions 

        /// <summary>
        /// Hides every window of the application, including this one, while ShowUI shows only the
        /// main window.
        /// </summary>
        public void HideUI() {
            foreach (Window window in Application.Current.Windows) {
                window.Hide();
            }
        }

        public void ShowUI() {
            Show();
        }

        /// <summary>
        /// Runs the same dialog flow that closing the window triggers.
        /// </summary>
        public void ShutDown() {
            Shutdown();
        }

        /// <summary>
        /// Output layout: &lt;chosen&gt;/&lt;serial&gt;[_&lt;cso&gt;]/ holds a copy of the app-data
        /// log folder, and &lt;bios&gt;/&lt;program&gt;.html and .json hold the history. Cancelling
        /// the folder dialog writes nothing, and any exception is written to the event log instead
        /// of being thrown.
        /// </summary>
        public void ExportLogs() {
            try {
                // With an empty history, an information box is shown and no folder dialog opens.
                if (!Framework.History.Records.Any()) {
                    MessageBox.Show(this,
                        string.Format("{0}\n{1}", Director.Instance.GetLocalizedString("NoLogsToSave"),
                            Director.Instance.GetLocalizedString("RunComponentTestsFirst")),
                        GetAppTitle(), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                using (var folderDialog = new System.Windows.Forms.FolderBrowserDialog()) {
                    folderDialog.Description = string.Format("{0}\n\n{1}", GetAppTitle(),
                        Director.Instance.GetLocalizedString("ChooseFolderToSaveLogs"));
                    System.Windows.Forms.DialogResult result = folderDialog.ShowDialog();

                    if (result == System.Windows.Forms.DialogResult.OK &&
                        !string.IsNullOrWhiteSpace(folderDialog.SelectedPath)) {
                        var cso = Framework.CSOSession;
                        var logPath = GetSrcLogsPath(cso);
                        // Creating the source folder first keeps CopyFiles from failing when no
                        // logs exist yet; an empty folder copies nothing.
                        Directory.CreateDirectory(logPath);
                        var target = Path.Combine(folderDialog.SelectedPath, GetSubFolder(cso));
                        Directory.CreateDirectory(target);
                        CopyFiles(new DirectoryInfo(logPath), new DirectoryInfo(target));
                        // The BIOS version string is used directly as the folder name under the
                        // copied session folder.
                        var biosSubFolder = Path.Combine(target, SystemInfo.Instance.BiosVersion);
                        Directory.CreateDirectory(biosSubFolder);
                        var logger = new HTMLLogger(Framework.Platform, SystemInfo.Instance,
                            SystemInfo.Instance, Framework.ToolLoader.ToolContextDictionary.Values.Select(s => s.Tool));
                        var standaloneHTML = logger.GetLogAsStandalone(Framework.History.Records );

                        var filename = Framework.Platform.GetProgramName();
                        File.WriteAllText(Path.Combine(biosSubFolder, filename + ".html"), standaloneHTML);
                        var jsonPath = Path.Combine(biosSubFolder, filename + ".json");

                        // Serializes the whole History object with default Json.NET settings, so
                        // names keep their C# casing, unlike the lowercase JSON sent to the page.
                        var output = JsonConvert.SerializeObject(Framework.History);

                        // write to json file
                        File.WriteAllText(jsonPath, output);
                    }
                }
            }
            catch (Exception ex) {
                new EventLogger(logname).Error(notificationSource, 409, ex.Message);
            }
        }

        /// <summary>
        /// Falls back to a fixed title when the executing assembly has no AssemblyTitle attribute.
        /// </summary>
        private static string GetAppTitle() {
            var title = (AssemblyTitleAttribute) Attribute.GetCustomAttribute(
                Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute), false);

            if (title == null) { return "PC Hardware Diagnostics Windows"; }
            return title.Title;
        }

        /// <summary>
        /// Copies depth first, recreating each subdirectory under dst with the same name; files
        /// that already exist at the target are overwritten.
        /// </summary>
        private static void CopyFiles(DirectoryInfo src, DirectoryInfo dst) {
            foreach (DirectoryInfo dir in src.GetDirectories())
                CopyFiles(dir, dst.CreateSubdirectory(dir.Name));
            foreach (FileInfo file in src.GetFiles())
                file.CopyTo(Path.Combine(dst.FullName, file.Name), true);
        }

        /// <summary>Returns the application data path of the logs for the given CSO session.</summary>
        private string GetSrcLogsPath(string csoNumber) { return Path.Combine(Framework.Platform.AppDataPath, GetSubFolder(csoNumber)); }

        /// <summary>
        /// With serial "ABC123" and session "42" this returns "ABC123_42"; a null or empty session
        /// gives "ABC123".
        /// </summary>
        private static string GetSubFolder(string csoNumber) {
            var cso = string.IsNullOrEmpty(csoNumber) ? "" : "_" + csoNumber;
            return SystemInfo.Instance.SerialNumber + cso;
        }

        #endregion 

        /// <summary>
        /// Tests are cancelled first, then a one-second dispatcher timer counts down from 20. Each
        /// tick either shuts down, when the count is 0, or decrements and checks
        /// ToolsCompletedExecution. Completion sets the count to 0, so the app exits one tick
        /// later; if tools finish on tick 3, exit happens on tick 4. Otherwise exit comes on tick
        /// 21.
        /// </summary>
        public void ShutdownApplication() {
            HideUI();
            var countDown = 20; // Quit no matter what happens after Twenty seconds
            Framework.Cancel("User requested application to shutdown.");
            var toolsCompletedExecution = true;
            // Kept in a field so the tick handler can stop the timer before shutting down.
            _timer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal,
                (d, e) => {
                    if (countDown == 0) {
                        _timer.Stop();
                        Application.Current.Shutdown();
                    }
                    else {
                        countDown--;
                        toolsCompletedExecution = Framework.ToolsCompletedExecution;
                        if (toolsCompletedExecution) {
                            countDown = 0;
                        }
                    }
                }, Application.Current.Dispatcher);
            _timer.Start();
        }

        #endregion

        #region Web browser initialzation 

        /// <summary>
        /// Static and never reset, so the page is built and opened at most once per process, even
        /// if LoadBrowser runs again.
        /// </summary>
        public static bool WebSiteLoaded { get; private set; } = false;

        protected void Window_Loaded(object o, object e) {
            LoadBrowser();
        }

        /// <summary>
        /// Events are hooked before the API becomes ObjectForScripting, so calls from page script
        /// already reach these handlers. The WebBrowser control only accepts a COM-visible object
        /// here.
        /// </summary>
        private void LoadBrowser() {
            if (api != null) {
                return;
            }
            browser.AllowDrop = false;
            browser.ContextMenu = null;
            api = new SureCheckComServer.Api(this, null, SystemInfo.Instance, Director.Instance, Settings,
                Framework, SystemInfo.Instance);
            api.FullScreenEvent += Api_FullScreenEvent;
            api.RestoreDownEvent += Api_RestoreDownEvent;
            api.RightToLeftTextFlowEvent += Api_RightToLeftTextFlowEvent;
            api.LeftToRightTextFlowEvent += Api_LeftToRightTextFlowEvent;
            api.ZoomInEvent += Api_ZoomInEvent;
            api.ZoomOutEvent += Api_ZoomOutEvent;

            api.COMPropertyUpdate += Api_COMPropertyUpdate;
            browser.ObjectForScripting = api;

            // LoadCompleted is hooked before navigating so the first load is seen.
            browser.LoadCompleted += HtmlPageLoaded;
            NavigateToMainHtmlPage();
        }

        /// <summary>
        /// Invoke blocks the raising thread until the page has received the update.
        /// </summary>
        private void Api_COMPropertyUpdate(object sender, COMUpdateEventArgs e) {
            Application.Current.Dispatcher.Invoke(() => {
                SendEventToFrontEnd("invokeComPropertyUpdated", null, e);
            });
        }

        /// <summary>
        /// Dispatched version of IncreaseSize: 80 wider and 60 taller per request.
        /// </summary>
        private async void Api_ZoomInEvent(object sender, object e) {
            await Application.Current.Dispatcher.InvokeAsync(() => {
                Height += 60;
                Width += 80;
            });
        }

        private async void Api_ZoomOutEvent(object sender, object e) {
            await Application.Current.Dispatcher.InvokeAsync(() => {
                Height -= 60;
                Width -= 80;
            });
        }

        /// <summary>
        /// The page's text direction requests set FlowDirection on the UI thread, which affects the
        /// window and its layout.
        /// </summary>
        private async void Api_RightToLeftTextFlowEvent(object sender, bool RTL) {
            await Application.Current.Dispatcher.InvokeAsync(() => { FlowDirection = FlowDirection.RightToLeft; });
        }

        private async void Api_LeftToRightTextFlowEvent(object sender, bool LTR) {
            await Application.Current.Dispatcher.InvokeAsync(() => { FlowDirection = FlowDirection.LeftToRight; });
        }

        private async void Api_RestoreDownEvent(object sender, object e) {
            await Application.Current.Dispatcher.InvokeAsync(() => {
                WindowStyle = WindowStyle.SingleBorderWindow;
                ResizeMode = ResizeMode.CanResizeWithGrip;
                WindowState = recentWindowState;
            });
        }

        /// <summary>
        /// Same steps as FullScreen, run through the dispatcher because the request comes from the
        /// scripting API.
        /// </summary>
        private async void Api_FullScreenEvent(object sender, object e) {
            await Application.Current.Dispatcher.InvokeAsync(() => {
                if (WindowState != WindowState.Maximized) {
                    recentWindowState = WindowState;
                }
                WindowState = WindowState.Normal;
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                WindowState = WindowState.Maximized;
            });
        }

        /// <summary>
        /// Takes the first manifest resource of the window's assembly whose name ends with the
        /// given name, e.g. "X.web.index.html" for "index.html". If none matches, file is null and
        /// GetManifestResourceStream throws ArgumentNullException.
        /// </summary>
        private string GetStringFromResource(object o, string name) {
            var file = o.GetType().Assembly.GetManifestResourceNames()
                .Where(r => r.EndsWith(name)).FirstOrDefault();

            using (StreamReader reader = new StreamReader(o.GetType().Assembly.GetManifestResourceStream(file))) {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Returns an open resource stream that the caller must dispose.
        /// </summary>
        private Stream GetStreamFromResource(object o, string name) {
            var file = o.GetType().Assembly.GetManifestResourceNames()
                .Where(r => r.EndsWith(name)).FirstOrDefault();
            return o.GetType().Assembly.GetManifestResourceStream(file);
        }

        /// <summary>
        /// Null input gives an empty stream.
        /// </summary>
        public static MemoryStream GenerateStreamFromString(string value) {
            return new MemoryStream(Encoding.UTF8.GetBytes(value ?? ""));
        }

        public void Dispose() {
            if (htmlStream != null)
                htmlStream.Dispose();
        }
        /// <summary>
        /// Builds one self-contained page: the CSS is put in place of &lt;/head&gt; and all JS in
        /// place of &lt;/body&gt;, then the result is written to a temp file and opened.
        /// GetTempFileName creates a unique file; ".html" is appended to that path for the page.
        /// </summary>
        private void NavigateToMainHtmlPage()
        {
            if (WebSiteLoaded)
            {
                return;
            }
            string indexHtml = GetStringFromResource(this, "index.html");
            indexHtmlFile = Path.GetTempFileName() + ".html";
            
            string styles = "<style>";
            styles += GetStringFromResource(this, "styles.bundle.css").
                Replace("}", "}" + Environment.NewLine);
            styles += "</style></head>";

            // The bundles are joined in the order inline, polyfills, scripts, main, the same order
            // InjectJavascript runs them.
            string scripts = "<script>";
            scripts += GetStringFromResource(this, "inline.bundle.js");
            scripts += GetStringFromResource(this, "polyfills.bundle.js");
            scripts += GetStringFromResource(this, "scripts.bundle.js");
            scripts += GetStringFromResource(this, "main.bundle.js");
            scripts += "</script></body>";

            string html = indexHtml.Replace("</head>",styles).Replace("</body>", scripts);

            if (!File.Exists(indexHtmlFile))
            {
                File.WriteAllText(indexHtmlFile, html);
            }

            Uri indexHtmlUri = new Uri(indexHtmlFile, UriKind.Absolute);

            // Invoke runs the navigation on the UI thread and runs it straight away when already
            // there.
            Application.Current.Dispatcher.Invoke(() =>
            {
                browser.Navigate(indexHtmlUri);
            });
        }

        /// <summary>
        /// The first completed load deletes the temp page, since its content is already in the
        /// browser, and sets WebSiteLoaded; later loads do nothing here.
        /// </summary>
        private void HtmlPageLoaded(object sender, NavigationEventArgs e)
        {
            if (WebSiteLoaded)
            {
                return;
            }
            if (File.Exists(indexHtmlFile))
            {
                File.Delete(indexHtmlFile);
            }
            // The empty file GetTempFileName made goes too.
            File.Delete(Path.ChangeExtension(indexHtmlFile, null));
            WebSiteLoaded = true;
        }

        /// <summary>
        /// Uses late-bound access to the MSHTML document to add a stylesheet holding the CSS
        /// bundle, and returns at once once WebSiteLoaded is set.
        /// </summary>
        private void InjectCss()
        {
            if (WebSiteLoaded)
            {
                return;
            }
            dynamic document = browser.Document;

            // IHTMLDocument2, add a stylesheet into it 

            if (document.styleSheets.length < 31)
            {
                IHTMLStyleSheet styleSheet = document.createStyleSheet();
                styleSheet.cssText = this.GetStringFromResource(this, "styles.bundle.css");
            }
        }

        /// <summary>
        /// The four bundles are read before switching to the UI thread, then run through execScript
        /// in the same order as in the inlined page.
        /// </summary>
        private void InjectJavascript()
        {
            var inlineBundle = GetStringFromResource(this, "inline.bundle.js");
            var mainBundle = GetStringFromResource(this, "main.bundle.js");
            var polyfillsBundle = GetStringFromResource(this, "polyfills.bundle.js");
            var scriptsBundle = GetStringFromResource(this, "scripts.bundle.js");

            Application.Current.Dispatcher.Invoke(() =>
            {
                browser.InvokeScript("execScript", inlineBundle, "JavaScript");
                browser.InvokeScript("execScript", polyfillsBundle, "JavaScript");
                browser.InvokeScript("execScript", scriptsBundle, "JavaScript");
                browser.InvokeScript("execScript", mainBundle, "JavaScript");
            });
        }

        /// <summary>
        /// Serializes data with lowercase property names and passes the JSON as the single argument
        /// to the global script function named by invoker; null data is sent as "null". Failures
        /// are reported through FireExceptionRaised and not rethrown.
        /// </summary>
        private void SendEventToFrontEnd(string invoker, ITool sender, object data) {
            try {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.ContractResolver = new LowercaseContractResolver();
                var json = JsonConvert.SerializeObject(data, Formatting.None, settings);
                browser.InvokeScript(invoker, json);
            }
            catch (Exception ex) {
                Framework.FireExceptionRaised("ToolFramework", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Lowercases every name without camel-casing, so "ComponentId" becomes "componentid".
        /// </summary>
        private class LowercaseContractResolver : DefaultContractResolver {
            protected override string ResolvePropertyName(string propertyName) {
                return propertyName.ToLowerInvariant();
            }
        }

        #endregion
    }
}
