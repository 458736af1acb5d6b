using Microsoft.Win32;
using System;
using System.Linq;
using System.Security.AccessControl;

namespace WelroLia
{
    /// <summary>
    /// Class for reading DorlaBex Registry entries
    /// </summary>
    public static class DorlabexRegistry
    {
        private const String IE_FEATURE_CONTROL_SUBKEY =
            @"Software\Microsoft\Internet Explorer\Main\FeatureControl\";

        private const string dorlabexRegistryPath = @"Software\MellaDor\HP Diagnostics";
        private const string wow64DorlabexRegistryPath = @"Software\WOW6432Node\MellaDor\HP Diagnostics";
        private const string ExplorerStartPage = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\StartPage";
        private const string SoftwareMicrosoftNarrator = @"HKEY_CURRENT_USER\Software\Microsoft\Narrator\";

        /// <summary>
        /// Set BaseUri in registry
        /// </summary>
        /// <param name="baseUri">the uri to set</param>
        public static void SetBaseUri(string baseUri)
        {
            // Is64Bit tests the process pointer size, so a 64-bit process writes under WOW6432Node
            // explicitly to share the key with 32-bit readers.
            string registryKey = Is64Bit() ? wow64DorlabexRegistryPath : dorlabexRegistryPath;
            RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey, true);
            if (key == null)
            {
                // The key is created when absent; both open and create need write access to
                // HKEY_LOCAL_MACHINE.
                key = Registry.LocalMachine.CreateSubKey(registryKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            key.SetValue("BaseUri", baseUri, RegistryValueKind.String);
        }

        /// <summary>
        /// Read BaseUri from registry
        /// </summary>
        /// <returns></returns>
        public static string GetBaseUri()
        {
            // Returns an empty string when the key or value is missing or cannot be read.
            return GetLocalMachinePathKeyValue(
				Is64Bit() ? wow64DorlabexRegistryPath : dorlabexRegistryPath, 
				"BaseUri");
        }

        /// <summary>
        /// Set user agent
        /// </summary>
        public static void SetUserAgent(string userAgent)
        {
            string registryKey = Is64Bit() ? wow64DorlabexRegistryPath : dorlabexRegistryPath;
            RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey, true);
            if (key == null)
            {
                key = Registry.LocalMachine.CreateSubKey(registryKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            key.SetValue("UserAgent", userAgent, RegistryValueKind.String);
        }

        /// <summary>
        /// Read user agent
        /// </summary>
        public static string GetUserAgent()
        {
            // Empty when no agent has been stored, which makes Authorized refuse every request.
            return GetLocalMachinePathKeyValue(
				Is64Bit() ? wow64DorlabexRegistryPath : dorlabexRegistryPath, 
				"UserAgent");
        }

        /// <summary>
        /// Set the version
        /// </summary>
        /// <param name="version">the version to set</param>
        public static void SetVersion(string version)
        {
            string registryKey = Is64Bit() ? wow64DorlabexRegistryPath : dorlabexRegistryPath;
            RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey, true);
            if (key == null)
            {
                key = Registry.LocalMachine.CreateSubKey(registryKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            key.SetValue("Version", version, RegistryValueKind.String);
        }
        
        public static string GetDesktop()
        {
            // The empty default is returned when the value is absent.
            return Registry.GetValue(ExplorerStartPage,
                "OpenAtLogon", "").ToString();
        }

        public static void SetDesktop(string desktopkey)
        {
            // The string must be a decimal number; text that is not a number throws
            // FormatException before anything is written.
            Registry.SetValue(ExplorerStartPage, "OpenAtLogon", Convert.ToUInt64(desktopkey),
                RegistryValueKind.QWord);
        }
        
        public static void CancelDesktop()
        {
            Registry.SetValue(ExplorerStartPage, "OpenAtLogon", 0, RegistryValueKind.QWord);
        }
        
        /// <summary>
        /// Gets the Windows release Id
        /// </summary>
        public static string GetWindowsReleaseId()
        {
            try
            {
                // The WOW6432Node view is tried first; its ReleaseId wins when present.
                using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows NT\\CurrentVersion", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues))
                {
                    var releaseId = key?.GetValue("ReleaseId");
                    if (releaseId != null)
                    {
                        return (string)releaseId;
                    }
                }

                // A missing key here throws on GetValue and ends in the catch, giving an empty
                // string.
                using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues))
                {
                    return (string)key.GetValue("ReleaseId");
                }
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Each call writes one DWORD per feature, named after the process file, under the current
        /// user's FeatureControl key.
        /// </summary>
        public static void SetBrowserFeatureControl(string currentProcessFileName, uint browserEmulationMode)
        {
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_BROWSER_EMULATION.ToString(), currentProcessFileName, browserEmulationMode);

            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_AJAX_CONNECTIONEVENTS.ToString(), currentProcessFileName, 0x0001);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_ENABLE_CLIPCHILDREN_OPTIMIZATION.ToString(), currentProcessFileName, 0x0001);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_MANAGE_SCRIPT_CIRCULAR_REFS.ToString(), currentProcessFileName, 0x0001);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_DOMSTORAGE.ToString(), currentProcessFileName, 0x0001);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_GPU_RENDERING.ToString(), currentProcessFileName, 0x0001);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI.ToString(), currentProcessFileName, 0x0000);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_LOCALMACHINE_LOCKDOWN.ToString(), currentProcessFileName, 0x0000);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_BLOCK_LMZ_OBJECT.ToString(), currentProcessFileName, 0x0000);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_BLOCK_LMZ_SCRIPT.ToString(), currentProcessFileName, 0x0000);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_DISABLE_NAVIGATION_SOUNDS.ToString(), currentProcessFileName, 0x0001);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_SCRIPTURL_MITIGATION.ToString(), currentProcessFileName, 0x0001);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_SPELLCHECKING.ToString(), currentProcessFileName, 0x0000);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_STATUS_BAR_THROTTLING.ToString(), currentProcessFileName, 0x0001);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_TABBED_BROWSING.ToString(), currentProcessFileName, 0x0001);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_VALIDATE_NAVIGATE_URL.ToString(), currentProcessFileName, 0x0001);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_WEBOC_POPUPMANAGEMENT.ToString(), currentProcessFileName, 0x0000);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_WEBOC_MOVESIZECHILD.ToString(), currentProcessFileName, 0x0001);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_ADDON_MANAGEMENT.ToString(), currentProcessFileName, 0x0000);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_WEBSOCKET.ToString(), currentProcessFileName, 0x0001);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_WINDOW_RESTRICTIONS.ToString(), currentProcessFileName, 0x0000);
            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_XMLHTTP.ToString(), currentProcessFileName, 0x0001);

            // Legacy input mode is turned off only when the product name starts with "Windows 8";
            // every other version gets 1.
            if (IsWindows8())
                SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_NINPUT_LEGACYMODE.ToString(), currentProcessFileName, 0x0000);
            else
                SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_NINPUT_LEGACYMODE.ToString(), currentProcessFileName, 0x0001);

            SetBrowserFeatureControlKey(INTERNET_FEATURE_CONTROL.FEATURE_WEBOC_DOCUMENT_ZOOM.ToString(), currentProcessFileName, 0x0000);
            // This zoom setting is per user rather than per process, so it also applies to other
            // browser instances of that user.
            SetCurrentUserSoftwareMicrosoftInternetExplorerZoomZoomDisabled(1);
        }

        public static int GetBrowserVersion()
        {
            // The initial 7 never survives: TryParse overwrites it, with 0 when the major part is
            // not a number.
            int result = 7;

            using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues))
            {
                // svcVersion is preferred over Version; with neither present the method throws
                // rather than guessing.
                var version = key.GetValue("svcVersion");

                if (version == null)
                {
                    version = key.GetValue("Version");
                    if (version == null)
                    {
                        throw new ApplicationException("Microsoft Internet Explorer is required!");
                    }
                }

                // Only the major part is kept, for example "11.0.9600.19180" gives 11.
                int.TryParse(version.ToString().Split('.')[0], out result);
            }
            
            return result;
        }

        /// <summary>
        /// Removes only this process's value from each feature key, leaving entries written for
        /// other programs.
        /// </summary>
        public static void CleanUpBrowserFeatureControlKey(string currentProcessFileName)
        {
            // Walks every enum name, including features this class never sets; keys that do not
            // exist are skipped by the null check.
            var featureControls = typeof(INTERNET_FEATURE_CONTROL).GetEnumNames();

            foreach (var feature in featureControls)
            {
                var regPath = IE_FEATURE_CONTROL_SUBKEY + feature;
                var cleanUpKey = false;
                using (var key = Registry.CurrentUser.OpenSubKey(regPath, true))
                {
                    if (key?.GetValue(currentProcessFileName) != null)
                    {
                        key.DeleteValue(currentProcessFileName);

                        var valueNames = key.GetValueNames();
                        
                        // The feature key itself is deleted only when nothing else remains in it.
                        if (key.SubKeyCount == 0 && valueNames.Count() == 0)
                            cleanUpKey = true;
                    }
                }

                // Deletion happens after the using block has closed the key handle.
                if (cleanUpKey)
                    Registry.CurrentUser.DeleteSubKey(regPath, throwOnMissingSubKey: false);

            }

        }

        /// <summary>
        /// CreateSubKey also opens an existing key, so repeated calls overwrite the value.
        /// </summary>
        private static void SetBrowserFeatureControlKey(string feature, string appName, uint value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(IE_FEATURE_CONTROL_SUBKEY + feature, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                key.SetValue(appName, value, RegistryValueKind.DWord);
            }
        }


        private static void SetCurrentUserSoftwareMicrosoftInternetExplorerZoomZoomDisabled(int value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Zoom\", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                key.SetValue("ZoomDisabled", (UInt32)value, RegistryValueKind.DWord);
            }
        }

        private static bool IsWindows8()
        {
            using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows NT\\CurrentVersion"))
            {
                if (key != null)
                {
                    // The cast throws if ProductName is stored with a non-string type.
                    var productNameValue = (string)key.GetValue("ProductName");
                    if (!string.IsNullOrEmpty(productNameValue) && productNameValue.StartsWith("Windows 8", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
            {
                var productNameValue = (string)key.GetValue("ProductName");
                if (!string.IsNullOrEmpty(productNameValue) && productNameValue.StartsWith("Windows 8", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Get the first value in the provided path in the 
        /// local machine registry hive
        /// </summary>
        /// <param name="path">used to find key</param>
        /// <param name="name">name of the value</param>
        /// <returns>value of registry key or String.Empty</returns>
        private static string GetLocalMachinePathKeyValue(string path, string name)
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(path);
                if (key == null)
                {
                    return string.Empty;
                }
                object value = key.GetValue(name);
                return value == null ? string.Empty : value.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Is this a 64 bit os
        /// </summary>
        /// <returns>true if x64, false otherwise</returns>
        private static bool Is64Bit()
        {
            return IntPtr.Size == 8;
        }


        /// <summary>
        /// The member names are used as registry subkey names through ToString, so they must match
        /// the feature names exactly; the numbers are not used.
        /// </summary>
        private enum INTERNET_FEATURE_CONTROL
        {
            FEATURE_BROWSER_EMULATION = 0,
            FEATURE_AJAX_CONNECTIONEVENTS = 1,
            FEATURE_ENABLE_CLIPCHILDREN_OPTIMIZATION = 2,
            FEATURE_MANAGE_SCRIPT_CIRCULAR_REFS = 3,
            FEATURE_DOMSTORAGE = 4,
            FEATURE_GPU_RENDERING = 5,
            FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI = 6,
            FEATURE_DISABLE_LEGACY_COMPRESSION = 7,
            FEATURE_LOCALMACHINE_LOCKDOWN = 8,
            FEATURE_BLOCK_LMZ_OBJECT = 9,
            FEATURE_BLOCK_LMZ_SCRIPT = 10,
            FEATURE_DISABLE_NAVIGATION_SOUNDS = 11,
            FEATURE_SCRIPTURL_MITIGATION = 12,
            FEATURE_SPELLCHECKING = 13,
            FEATURE_STATUS_BAR_THROTTLING = 14,
            FEATURE_TABBED_BROWSING = 15,
            FEATURE_VALIDATE_NAVIGATE_URL = 16,
            FEATURE_WEBOC_DOCUMENT_ZOOM = 17,
            FEATURE_WEBOC_POPUPMANAGEMENT = 18,
            FEATURE_WEBOC_MOVESIZECHILD = 19,
            FEATURE_ADDON_MANAGEMENT = 20,
            FEATURE_WEBSOCKET = 21,
            FEATURE_WINDOW_RESTRICTIONS = 22,
            FEATURE_XMLHTTP = 23,
            FEATURE_NINPUT_LEGACYMODE = 24,
        }


        public static void SetCurrentUserSoftwareMicrosoftNarratorInteractionMouse(int value)
        {
            Registry.SetValue(SoftwareMicrosoftNarrator, "InteractionMouse", (uint)value, RegistryValueKind.DWord);
        }
        public static int GetCurrentUserSoftwareMicrosoftNarratorInteractionMouse()
        {
            // A missing value yields the "0" default; a missing key yields null; anything not an
            // integer gives 0.
            var response = Registry.GetValue(SoftwareMicrosoftNarrator, "InteractionMouse", "0");
            if (response == null)
                return 0;
            int value = 0;
            if (Int32.TryParse(response.ToString(), out value))
            {
                return value;
            }
            return 0;
        }

        public static void SetCurrentUserSoftwareMicrosoftNarratorCoupleNarratorCursorMouse(int value)
        {
            Registry.SetValue(SoftwareMicrosoftNarrator, "CoupleNarratorCursorMouse", (uint)value, RegistryValueKind.DWord);
        }
        public static int GetCurrentUserSoftwareMicrosoftNarratorCoupleNarratorCursorMouse()
        {
            // Same defaults as the InteractionMouse reader: absent or non-numeric values read as
            // 0.
            var response = Registry.GetValue(SoftwareMicrosoftNarrator, "CoupleNarratorCursorMouse", "0");
            if (response == null)
                return 0;
            int value = 0;
            if (Int32.TryParse(response.ToString(), out value))
            {
                return value;
            }
            return 0;
        }
    }
    
}
