/*
 * Supplies the director's localized interface text and registers its built-in tools with the host
 * tool framework. The nested LocalizedContent class has no state of its own: each getter reads
 * `content[Localize.Language]` under a key spelled like the property, and re-reads it on every
 * access, so a change of `Localize.Language` shows up on the next read. RegisterBuiltInTools is
 * the public entry point. It awaits discovery registration, which passes through
 * RegisterBuiltInDiscoveryTools into RegisterDiscoveryTool. It then blocks until a hardware scan
 * finishes, builds the tool groups, and sets the loaded flag last. The `toolManager`, `toolgroups`
 * and `toolsAreLoaded` fields tie these steps to the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Interfaces;
using HPSU_Core2;

namespace WelroLia
{
    /// <summary>
    /// Director class
    /// Director class used by the tool framework to start the tool and
    /// access it.
    /// </summary>
    public partial class Director : BaseDirector, ISureCheckDirector, ToolFrameworkPackage.IDirector
    {
        /// <summary>
        /// LocalizedContent for localization
        /// </summary>
        private partial class LocalizedContent
        {
            /// <summary>
            /// Gets the ac adapter is connected.
            /// </summary>
            /// <value>
            /// The ac adapter is connected.
            /// </value>
            public string AcAdapterIsConnected { get { return content[Localize.Language]["AcAdapterIsConnected"]; } }
            /// <summary>
            /// Gets the ac adapter is not connected.
            /// </summary>
            /// <value>
            /// The ac adapter is not connected.
            /// </value>
            public string AcAdapterIsNotConnected { get { return content[Localize.Language]["AcAdapterIsNotConnected"]; } }
            /// <summary>
            /// Gets the ac power check desc1.
            /// </summary>
            /// <value>
            /// The ac power check desc1.
            /// </value>
            public string ACPowerCheckDesc1 { get { return content[Localize.Language]["ACPowerCheckDesc1"]; } }
            /// <summary>
            /// Gets the ac power check desc2.
            /// </summary>
            /// <value>
            /// The ac power check desc2.
            /// </value>
            public string ACPowerCheckDesc2 { get { return content[Localize.Language]["ACPowerCheckDesc2"]; } }
            /// <summary>
            /// Gets the ac power check title.
            /// </summary>
            /// <value>
            /// The ac power check title.
            /// </value>
            public string ACPowerCheckTitle { get { return content[Localize.Language]["ACPowerCheckTitle"]; } }
            /// <summary>
            /// Gets the admin check desc.
            /// </summary>
            /// <value>
            /// The admin check desc.
            /// </value>
            public string AdminCheckDesc { get { return content[Localize.Language]["AdminCheckDesc"]; } }
            /// <summary>
            /// Gets the admin check title.
            /// </summary>
            /// <value>
            /// The admin check title.
            /// </value>
            public string AdminCheckTitle { get { return content[Localize.Language]["AdminCheckTitle"]; } }
            /// <summary>
            /// Gets the application purpose.
            /// </summary>
            /// <value>
            /// The application purpose.
            /// </value>
            public string ApplicationPurpose { get { return content[Localize.Language]["ApplicationPurpose"]; } }
            /// <summary>
            /// Gets the audio.
            /// </summary>
            /// <value>
            /// The audio.
            /// </value>
            public string Audio { get { return content[Localize.Language]["Audio"]; } }
            /// <summary>
            /// Gets the batt description.
            /// </summary>
            /// <value>
            /// The batt description.
            /// </value>
            public string BattDescription { get { return content[Localize.Language]["BattDescription"]; } }
            /// <summary>
            /// Gets the cannot execute diagnostics.
            /// </summary>
            /// <value>
            /// The cannot execute diagnostics.
            /// </value>
            public string CannotExecuteDiagnostics { get { return content[Localize.Language]["CannotExecuteDiagnostics"]; } }
            /// <summary>
            /// Gets the debug.
            /// </summary>
            /// <value>
            /// The debug.
            /// </value>
            public string Debug { get { return content[Localize.Language]["Debug"]; } }
            /// <summary>
            /// Gets the diagnostics not run.
            /// </summary>
            /// <value>
            /// The diagnostics not run.
            /// </value>
            public string DiagnosticsNotRun { get { return content[Localize.Language]["DiagnosticsNotRun"]; } }
            /// <summary>
            /// Gets the error MSG.
            /// </summary>
            /// <value>
            /// The error MSG.
            /// </value>
            public string ErrorMsg { get { return content[Localize.Language]["ErrorMsg"]; } }
            /// <summary>
            /// Gets the exception window title.
            /// </summary>
            /// <value>
            /// The exception window title.
            /// </value>
            public string ExceptionWindowTitle { get { return content[Localize.Language]["ExceptionWindowTitle"]; } }
            /// <summary>
            /// Gets the exit.
            /// </summary>
            /// <value>
            /// The exit.
            /// </value>
            public string Exit { get { return content[Localize.Language]["Exit"]; } }
            /// <summary>
            /// Gets the extended system tests.
            /// </summary>
            /// <value>
            /// The extended system tests.
            /// </value>
            public string ExtendedSystemTests { get { return content[Localize.Language]["ExtendedSystemTests"]; } }
            /// <summary>
            /// Gets the failed to execute diagnostics.
            /// </summary>
            /// <value>
            /// The failed to execute diagnostics.
            /// </value>
            public string FailedToExecuteDiagnostics { get { return content[Localize.Language]["FailedToExecuteDiagnostics"]; } }
            /// <summary>
            /// Gets the failure identifier.
            /// </summary>
            /// <value>
            /// The failure identifier.
            /// </value>
            public string FailureId { get { return content[Localize.Language]["FailureId"]; } }
            /// <summary>
            /// Gets the fast system tests.
            /// </summary>
            /// <value>
            /// The fast system tests.
            /// </value>
            public string FastSystemTests { get { return content[Localize.Language]["FastSystemTests"]; } }
            /// <summary>
            /// Gets the generic.
            /// </summary>
            /// <value>
            /// The generic.
            /// </value>
            public string Generic { get { return content[Localize.Language]["Generic"]; } }
            /// <summary>
            /// Gets the hard drive SSD.
            /// </summary>
            /// <value>
            /// The hard drive SSD.
            /// </value>
            public string HardDriveSSD { get { return content[Localize.Language]["HardDriveSSD"]; } }
            /// <summary>
            /// Gets the ie ver check desc.
            /// </summary>
            /// <value>
            /// The ie ver check desc.
            /// </value>
            public string IEVerCheckDesc { get { return content[Localize.Language]["IEVerCheckDesc"]; } }
            /// <summary>
            /// Gets the input devices.
            /// </summary>
            /// <value>
            /// The input devices.
            /// </value>
            public string InputDevices { get { return content[Localize.Language]["InputDevices"]; } }
            /// <summary>
            /// Gets the limited user 1.
            /// </summary>
            /// <value>
            /// The limited user 1.
            /// </value>
            public string LIMITED_USER_1 { get { return content[Localize.Language]["LIMITED_USER_1"]; } }
            /// <summary>
            /// Gets the more information.
            /// </summary>
            /// <value>
            /// The more information.
            /// </value>
            public string MoreInfo { get { return content[Localize.Language]["MoreInfo"]; } }
            /// <summary>
            /// Gets the networking.
            /// </summary>
            /// <value>
            /// The networking.
            /// </value>
            public string Networking { get { return content[Localize.Language]["Networking"]; } }
            /// <summary>
            /// Gets the next.
            /// </summary>
            /// <value>
            /// The next.
            /// </value>
            public string Next { get { return content[Localize.Language]["Next"]; } }
            /// <summary>
            /// Gets the no.
            /// </summary>
            /// <value>
            /// The no.
            /// </value>
            public string No { get { return content[Localize.Language]["No"]; } }
            /// <summary>
            /// Gets the ok.
            /// </summary>
            /// <value>
            /// The ok.
            /// </value>
            public string Ok { get { return content[Localize.Language]["Ok"]; } }
            /// <summary>
            /// Gets the power source.
            /// </summary>
            /// <value>
            /// The power source.
            /// </value>
            public string PowerSource { get { return content[Localize.Language]["PowerSource"]; } }
            /// <summary>
            /// Gets the primary battery is defective.
            /// </summary>
            /// <value>
            /// The primary battery is defective.
            /// </value>
            public string PrimaryBatteryIsDefective { get { return content[Localize.Language]["PrimaryBatteryIsDefective"]; } }
            /// <summary>
            /// Gets the primary battery is ok.
            /// </summary>
            /// <value>
            /// The primary battery is ok.
            /// </value>
            public string PrimaryBatteryIsOK { get { return content[Localize.Language]["PrimaryBatteryIsOK"]; } }
            /// <summary>
            /// Gets the processor mother board.
            /// </summary>
            /// <value>
            /// The processor mother board.
            /// </value>
            public string ProcessorMotherBoard { get { return content[Localize.Language]["ProcessorMotherBoard"]; } }
            /// <summary>
            /// Gets the second battery is defective.
            /// </summary>
            /// <value>
            /// The second battery is defective.
            /// </value>
            public string SecondBatteryIsDefective { get { return content[Localize.Language]["SecondBatteryIsDefective"]; } }
            /// <summary>
            /// Gets the second battery is ok.
            /// </summary>
            /// <value>
            /// The second battery is ok.
            /// </value>
            public string SecondBatteryIsOK { get { return content[Localize.Language]["SecondBatteryIsOK"]; } }
            /// <summary>
            /// Gets the shut down in progress.
            /// </summary>
            /// <value>
            /// The shut down in progress.
            /// </value>
            public string ShutDownInProgress { get { return content[Localize.Language]["ShutDownInProgress"]; } }
            /// <summary>
            /// Gets the shuttingdown desc.
            /// </summary>
            /// <value>
            /// The shuttingdown desc.
            /// </value>
            public string ShuttingdownDesc { get { return content[Localize.Language]["ShuttingdownDesc"]; } }
            /// <summary>
            /// Gets the stressors.
            /// </summary>
            /// <value>
            /// The stressors.
            /// </value>
            public string Stressors { get { return content[Localize.Language]["Stressors"]; } }
            /// <summary>
            /// Gets the submit.
            /// </summary>
            /// <value>
            /// The submit.
            /// </value>
            public string Submit { get { return content[Localize.Language]["Submit"]; } }
            /// <summary>
            /// Gets the submit to support.
            /// </summary>
            /// <value>
            /// The submit to support.
            /// </value>
            public string SubmitToHPSupport { get { return content[Localize.Language]["SubmitToHPSupport"]; } }
            /// <summary>
            /// Gets the submit warranty code.
            /// </summary>
            /// <value>
            /// The submit warranty code.
            /// </value>
            public string SubmitWarrantyCode { get { return content[Localize.Language]["SubmitWarrantyCode"]; } }
            /// <summary>
            /// Gets the system support check desc.
            /// </summary>
            /// <value>
            /// The system support check desc.
            /// </value>
            public string SystemSupportCheckDesc { get { return content[Localize.Language]["SystemSupportCheckDesc"]; } }
            /// <summary>
            /// Gets the system support check title.
            /// </summary>
            /// <value>
            /// The system support check title.
            /// </value>
            public string SystemSupportCheckTitle { get { return content[Localize.Language]["SystemSupportCheckTitle"]; } }
            /// <summary>
            /// Gets the third battery is defective.
            /// </summary>
            /// <value>
            /// The third battery is defective.
            /// </value>
            public string ThirdBatteryIsDefective { get { return content[Localize.Language]["ThirdBatteryIsDefective"]; } }
            /// <summary>
            /// Gets the third battery is ok.
            /// </summary>
            /// <value>
            /// The third battery is ok.
            /// </value>
            public string ThirdBatteryIsOK { get { return content[Localize.Language]["ThirdBatteryIsOK"]; } }
            /// <summary>
            /// Gets the unknown diagnostics.
            /// </summary>
            /// <value>
            /// The unknown diagnostics.
            /// </value>
            public string UnknownDiagnostics { get { return content[Localize.Language]["UnknownDiagnostics"]; } }
            /// <summary>
            /// Gets the video display.
            /// </summary>
            /// <value>
            /// The video display.
            /// </value>
            public string VideoDisplay { get { return content[Localize.Language]["VideoDisplay"]; } }
            /// <summary>
            /// Gets the web server timeout.
            /// </summary>
            /// <value>
            /// The web server timeout.
            /// </value>
            public string WebServerTimeout { get { return content[Localize.Language]["WebServerTimeout"]; } }
            /// <summary>
            /// Gets the wired networking.
            /// </summary>
            /// <value>
            /// The wired networking.
            /// </value>
            public string WiredNetworking { get { return content[Localize.Language]["WiredNetworking"]; } }
            /// <summary>
            /// Gets the wireless networking.
            /// </summary>
            /// <value>
            /// The wireless networking.
            /// </value>
            public string WirelessNetworking { get { return content[Localize.Language]["WirelessNetworking"]; } }
            /// <summary>
            /// Gets the yes.
            /// </summary>
            /// <value>
            /// The yes.
            /// </value>
            public string Yes { get { return content[Localize.Language]["Yes"]; } }
            /// <summary>
            /// Gets the choose folder to save logs.
            /// </summary>
            /// <value>
            /// The choose folder to save logs.
            /// </value>
            public string ChooseFolderToSaveLogs { get { return content[Localize.Language]["ChooseFolderToSaveLogs"]; } }
            /// <summary>
            /// Gets the no logs to save.
            /// </summary>
            /// <value>
            /// The no logs to save.
            /// </value>
            public string NoLogsToSave { get { return content[Localize.Language]["NoLogsToSave"]; } }
            /// <summary>
            /// Gets the run component tests first.
            /// </summary>
            /// <value>
            /// The run component tests first.
            /// </value>
            public string RunComponentTestsFirst { get { return content[Localize.Language]["RunComponentTestsFirst"]; } }
            /// <summary>
            /// Gets the multimedia.
            /// </summary>
            /// <value>
            /// The multimedia.
            /// </value>
            public string Multimedia { get { return content[Localize.Language]["Multimedia"]; } }
            /// <summary>
            /// Gets the notification battery status error1.
            /// </summary>
            /// <value>
            /// The notification battery status error1.
            /// </value>
            public string NotificationBatteryStatusError1 { get { return content[Localize.Language]["NotificationBatteryStatusError1"]; } }
            /// <summary>
            /// Gets the notification smart check error1.
            /// </summary>
            /// <value>
            /// The notification smart check error1.
            /// </value>
            public string NotificationSmartCheckError1 { get { return content[Localize.Language]["NotificationSmartCheckError1"]; } }
            /// <summary>
            /// Gets the disable.
            /// </summary>
            /// <value>
            /// The disable.
            /// </value>
            public string Disable { get { return content[Localize.Language]["Disable"]; } }
            /// <summary>
            /// Gets the enable.
            /// </summary>
            /// <value>
            /// The enable.
            /// </value>
            public string Enable { get { return content[Localize.Language]["Enable"]; } }
            /// <summary>
            /// Gets the shutdown monitoring task is disabled1.
            /// </summary>
            /// <value>
            /// The shutdown monitoring task is disabled1.
            /// </value>
            public string ShutdownMonitoringTaskIsDisabled1 { get { return content[Localize.Language]["ShutdownMonitoringTaskIsDisabled1"]; } }
            /// <summary>
            /// Gets the shutdown monitoring task is enabled1.
            /// </summary>
            /// <value>
            /// The shutdown monitoring task is enabled1.
            /// </value>
            public string ShutdownMonitoringTaskIsEnabled1 { get { return content[Localize.Language]["ShutdownMonitoringTaskIsEnabled1"]; } }
            /// <summary>
            /// Gets the notification battery status error2.
            /// </summary>
            /// <value>
            /// The notification battery status error2.
            /// </value>
            public string NotificationBatteryStatusError2 { get { return content[Localize.Language]["NotificationBatteryStatusError2"]; } }
            /// <summary>
            /// Gets the notification battery status error3.
            /// </summary>
            /// <value>
            /// The notification battery status error3.
            /// </value>
            public string NotificationBatteryStatusError3 { get { return content[Localize.Language]["NotificationBatteryStatusError3"]; } }
            /// <summary>
            /// Gets the notification battery status error4.
            /// </summary>
            /// <value>
            /// The notification battery status error4.
            /// </value>
            public string NotificationBatteryStatusError4 { get { return content[Localize.Language]["NotificationBatteryStatusError4"]; } }
            /// <summary>
            /// Gets the notification smart check error2.
            /// </summary>
            /// <value>
            /// The notification smart check error2.
            /// </value>
            public string NotificationSmartCheckError2 { get { return content[Localize.Language]["NotificationSmartCheckError2"]; } }
            /// <summary>
            /// Gets the notification smart check error3.
            /// </summary>
            /// <value>
            /// The notification smart check error3.
            /// </value>
            public string NotificationSmartCheckError3 { get { return content[Localize.Language]["NotificationSmartCheckError3"]; } }
            /// <summary>
            /// Gets the notification smart check error4.
            /// </summary>
            /// <value>
            /// The notification smart check error4.
            /// </value>
            public string NotificationSmartCheckError4 { get { return content[Localize.Language]["NotificationSmartCheckError4"]; } }
            /// <summary>
            /// Gets the shutdown monitoring task is disabled2.
            /// </summary>
            /// <value>
            /// The shutdown monitoring task is disabled2.
            /// </value>
            public string ShutdownMonitoringTaskIsDisabled2 { get { return content[Localize.Language]["ShutdownMonitoringTaskIsDisabled2"]; } }
            /// <summary>
            /// Gets the shutdown monitoring task is disabled3.
            /// </summary>
            /// <value>
            /// The shutdown monitoring task is disabled3.
            /// </value>
            public string ShutdownMonitoringTaskIsDisabled3 { get { return content[Localize.Language]["ShutdownMonitoringTaskIsDisabled3"]; } }
            /// <summary>
            /// Gets the shutdown monitoring task is enabled2.
            /// </summary>
            /// <value>
            /// The shutdown monitoring task is enabled2.
            /// </value>
            public string ShutdownMonitoringTaskIsEnabled2 { get { return content[Localize.Language]["ShutdownMonitoringTaskIsEnabled2"]; } }
            /// <summary>
            /// Gets the shutdown monitoring task is enabled3.
            /// </summary>
            /// <value>
            /// The shutdown monitoring task is enabled3.
            /// </value>
            public string ShutdownMonitoringTaskIsEnabled3 { get { return content[Localize.Language]["ShutdownMonitoringTaskIsEnabled3"]; } }
            /// <summary>
            /// Gets the memory.
            /// </summary>
            /// <value>
            /// The memory.
            /// </value>
            public string Memory { get { return content[Localize.Language]["Memory"]; } }
            /// <summary>
            /// Gets the BHM00.
            /// </summary>
            /// <value>
            /// The BHM00.
            /// </value>
            public string BHM00 { get { return content[Localize.Language]["BHM00"]; } }
            /// <summary>
            /// Gets the BHM01.
            /// </summary>
            /// <value>
            /// The BHM01.
            /// </value>
            public string BHM01 { get { return content[Localize.Language]["BHM01"]; } }
            /// <summary>
            /// Gets the BHM02.
            /// </summary>
            /// <value>
            /// The BHM02.
            /// </value>
            public string BHM02 { get { return content[Localize.Language]["BHM02"]; } }
            /// <summary>
            /// Gets the BHM03.
            /// </summary>
            /// <value>
            /// The BHM03.
            /// </value>
            public string BHM03 { get { return content[Localize.Language]["BHM03"]; } }
            /// <summary>
            /// Gets the BHM04.
            /// </summary>
            /// <value>
            /// The BHM04.
            /// </value>
            public string BHM04 { get { return content[Localize.Language]["BHM04"]; } }
            /// <summary>
            /// Gets the BHM11.
            /// </summary>
            /// <value>
            /// The BHM11.
            /// </value>
            public string BHM11 { get { return content[Localize.Language]["BHM11"]; } }
            /// <summary>
            /// Gets the ABO20.
            /// </summary>
            /// <value>
            /// The ABO20.
            /// </value>
            public string ABO20 { get { return content[Localize.Language]["ABO20"]; } }
            /// <summary>
            /// Gets the ABO21.
            /// </summary>
            /// <value>
            /// The ABO21.
            /// </value>
            public string ABO21 { get { return content[Localize.Language]["ABO21"]; } }
            /// <summary>
            /// Gets the ABO22.
            /// </summary>
            /// <value>
            /// The ABO22.
            /// </value>
            public string ABO22 { get { return content[Localize.Language]["ABO22"]; } }
            /// <summary>
            /// Gets the ABO23.
            /// </summary>
            /// <value>
            /// The ABO23.
            /// </value>
            public string ABO23 { get { return content[Localize.Language]["ABO23"]; } }
            /// <summary>
            /// Gets the ABO24.
            /// </summary>
            /// <value>
            /// The ABO24.
            /// </value>
            public string ABO24 { get { return content[Localize.Language]["ABO24"]; } }
            /// <summary>
            /// Gets the BCF30.
            /// </summary>
            /// <value>
            /// The BCF30.
            /// </value>
            public string BCF30 { get { return content[Localize.Language]["BCF30"]; } }
            /// <summary>
            /// Gets the BCF31.
            /// </summary>
            /// <value>
            /// The BCF31.
            /// </value>
            public string BCF31 { get { return content[Localize.Language]["BCF31"]; } }
            /// <summary>
            /// Gets the BCF32.
            /// </summary>
            /// <value>
            /// The BCF32.
            /// </value>
            public string BCF32 { get { return content[Localize.Language]["BCF32"]; } }
            /// <summary>
            /// Gets the BHM12.
            /// </summary>
            /// <value>
            /// The BHM12.
            /// </value>
            public string BHM12 { get { return content[Localize.Language]["BHM12"]; } }
        };
        /// <summary>
        /// Registers the tool with the tool manager. The director will register
        /// all tools with the tool framework.
        /// </summary>
        /// <param name="framework">The framework object.</param>
        /// <param name="tool">The object to register with the framework.</param>
        /// <returns>The task to await on</returns>
        private async Task RegisterDiscoveryTool(ToolFrameworkPackage.IToolFramework framework, ToolFrameworkPackage.ILoadableTool tool)
        {
            // ILoadableTool and ITool are separate interfaces, so an object handed in for
            // discovery may or may not also be a framework tool. The `as` cast checks this without
            // throwing. When the object does not implement ITool, `d` is null and the framework
            // load step is skipped. A null `tool` also yields a null `d`, so the cast itself never
            // fails. The first real use of `tool` comes at the registration call below.
            var d = tool as ToolFrameworkPackage.ITool;

            // Only objects that implement ITool are handed to the framework's ToolLoader. Others
            // skip loading entirely but still go on to discovery registration below. For example,
            // a StorageDiscovery that is also an ITool is loaded and then registered. An object
            // that is only an ILoadableTool is just registered. Removing this check would pass
            // null into the loader list for non-ITool objects.
            if (d != null)
            {
                // `ToolLoader.Load` takes a list of tools, so the single tool is wrapped in a new
                // one-element list. The load is awaited, so discovery registration on the next
                // step starts only after loading has finished. If Load throws, the exception
                // surfaces at this await. The method then exits before reaching
                // `toolManager.RegisterDiscoveryTool`, which leaves the tool loaded into the
                // framework but not registered for discovery.
                await framework.ToolLoader.Load(new List<ToolFrameworkPackage.ITool>() { d });
            }

            // This runs on both branches, whether or not the tool was loaded above. The tool is
            // registered with the tool manager under its own ItemType. The `toolManager` field
            // must already be assigned before this method runs, and `tool` must be non-null, since
            // `tool.ItemType` is read here without a check. The registration is awaited, so the
            // task returned to RegisterBuiltInDiscoveryTools completes only once the manager call
            // has finished.
            await toolManager.RegisterDiscoveryTool(tool.ItemType, tool);
        }
        /// <summary>
        /// Registers the built in discovery tools.
        /// </summary>
        /// <param name="framework">The framework.</param>
        private async Task RegisterBuiltInDiscoveryTools(ToolFrameworkPackage.IToolFramework framework)
        {
            // StorageDiscovery and the two RALRIZOLog tools are registered here, in order. Each call
            // constructs a fresh instance and routes it through RegisterDiscoveryTool, which loads
            // it if it is an ITool and then registers it by its ItemType. The call is awaited, so
            // RegisterBuiltInTools resumes only after the load and registration have completed. An
            // exception from either step propagates to the caller unchanged.
            await RegisterDiscoveryTool(framework, new StorageDiscovery());
            await RegisterDiscoveryTool(framework, new RALRIZOLogTool());
            await RegisterDiscoveryTool(framework, new ClearRALRIZOLogTool());
        }
        /// <summary>
        /// Registers the built in tools.
        /// </summary>
        /// <param name="framework">The framework.</param>
        public async Task RegisterBuiltInTools(ToolFrameworkPackage.IToolFramework framework)
        {
            // Discovery tools are registered first and awaited, before the hardware scan and the
            // tool-group build. Every later step in this method therefore runs after the storage
            // discovery tool is known to the tool manager. If registration throws, the method
            // stops here: no scan is started, `toolgroups` is not rebuilt, and `toolsAreLoaded`
            // keeps whatever value it had.
            await RegisterBuiltInDiscoveryTools(framework);
            // The system information object comes from the static `SystemInfo.Instance` property
            // rather than being constructed here. The scan on the next line is started on that
            // object.
            ToolFrameworkPackage.SystemInfo info = ToolFrameworkPackage.SystemInfo.Instance;
            // The scan is waited on with a blocking Wait rather than an await. The calling thread
            // is held until the scan has finished, and the remainder of this async method runs
            // after it. Because of this ordering, InitializeToolGroups on the next line never
            // starts while the scan is still in progress. An exception raised by the scan stops
            // the method here, before the tool groups are built or the loaded flag is set.
            info.InitiateHardwareScan().Wait();
            // The tool groups are built only after discovery registration and the hardware scan
            // have both completed. The result replaces whatever `toolgroups` held before, so
            // calling RegisterBuiltInTools again rebuilds the groups rather than adding to them.
            // If InitializeToolGroups throws, `toolgroups` keeps its previous value and the loaded
            // flag below is not set.
            toolgroups = InitializeToolGroups();
            // The flag is set last and is reached only if every earlier step completed without an
            // exception. Code that reads `toolsAreLoaded` as true can therefore rely on discovery
            // registration, the hardware scan and the assignment of `toolgroups` having all
            // finished in that order. Moving this line above any of them would let the flag report
            // loaded while the groups were still unassigned or the scan was unfinished.
            toolsAreLoaded = true;
        }


    }
}
