using System;
using System.Linq;
using Microsoft.Win32;
using System.Management;

namespace WelroLia
{
    public class DORDALIO
    {
        public static bool IsInstalled()
        {
            // Counts as installed when a package subkey starts with that prefix or a version value
            // can be read.
            return RegistryClassesRootKeyExists("Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppModel\\Repository\\Packages", "AD2F1837.BrariVia") || !String.IsNullOrEmpty(GetVersion());
        }
        
        public static string GetVersion()
        {
            string version = GetLocalMachinePathKeyValue(
				string.Format("SOFTWARE\\{0}MellaDor\\ZalneTo", Set64BitPath()),
                "Version");
            
			// The first registry location wins; the second is read only when the first gives an
			// empty string.
			return string.IsNullOrEmpty(version)?
                GetLocalMachinePathKeyValue(
					string.Format("SOFTWARE\\{0}HP\\ZalneTo", Set64BitPath()), 
					"Version")
                :version;        
        }
        
        public static string GetManufacturer()
        {
            var result = string.Empty;
            
            using (var query =
                new ManagementObjectSearcher(
                    "Select Manufacturer from Win32_ComputerSystem"))
            {
                try
                {
                    foreach (var res in query.Get())
                    {
                        // Only the first WMI result is used.
                        result = (string)((ManagementObject)res)["Manufacturer"];
                        break;
                    }
                }
                catch
                {
                    
                }
            }

            return result;
        }
        
		public static string GetOSVersion()
        {
            var strReturn = "";
            using (var objMos = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_OperatingSystem")))
            {
                try
                {

                    var strOSSKU = "";
                    var strArchitecture = "";
                    var strSPVer = "";
                    var strVersion = "";

                    foreach (ManagementObject objMo in objMos.Get())
                    {
                        // The SKU already ends with a dot; a null property throws and the method
                        // returns "err".
                        strOSSKU = objMo["OperatingSystemSKU"].ToString() + ".";
                        strArchitecture = objMo["OSArchitecture"].ToString();
                        strSPVer = objMo["ServicePackMajorVersion"].ToString();
                        strVersion = objMo["Version"].ToString();
                    }

                    strReturn = "";
                    var major = Environment.OSVersion.Version.Major;
                    var minor = Environment.OSVersion.Version.Minor;
                    try
                    {
                        var versionSplit = strVersion.Split('.');
                        // For example "10.0.19041" gives major 10 and minor 0; if parsing fails,
                        // the Environment.OSVersion values are kept.
                        major = Convert.ToInt32(versionSplit[0]);
                        minor = Convert.ToInt32(versionSplit[1]);
                    }
                    catch (Exception e)
                    {
                        //ignored
                    }

                    // The leading digit encodes the version band: below 6 gives 0, 6.0 to 6.3 give
                    // 1 to 4, anything newer gives 5.
                    if (major < 6)
                        strReturn = "0."; //2003 or below
                    else if (major == 6 && minor == 0)
                        strReturn = "1."; //Vista/2008
                    else if (major == 6 && minor == 1)
                        strReturn = "2."; //Win7/2008 R2
                    else if (major == 6 && minor == 2)
                        strReturn = "3."; //Win8
                    else if (major == 6 && minor == 3)
                        strReturn = "4."; //Win8.1/2012 R2
                    else
                        strReturn = "5."; // Win 10

                    strReturn += strOSSKU;

                    //filter architecture (only keep first 2 digit info)
                    if (strArchitecture != null && strArchitecture.Length > 2)
                        strArchitecture = strArchitecture.Substring(0, 2);

                    strReturn = strReturn + strArchitecture + ".";

                    //If Windows 10, retrieve releaseId from registry
                    //else, use CSD (service pack) value
                    if (strReturn.Substring(0, 2) == "5.")
                    {
                        var releaseId = "0";
                        using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + Set64BitPath() + "Microsoft\\Windows NT\\CurrentVersion"))
                        {
                            if (key != null)
                            {
                                // ReleaseId defaults to "0" when the value is absent or the key
                                // cannot be opened.
                                releaseId = key.GetValue("ReleaseId", "0").ToString();
                            }

                            strReturn += releaseId;
                            return strReturn;
                        }
                    }
                    
                    strReturn += strSPVer;
                    return strReturn;
                }
                catch
                {
                    return "err";
                }
                
            }
            
        }

        /// <summary>
        /// Path segment that a 64-bit process inserts to reach the 32-bit registry view.
        /// </summary>
        private static string Set64BitPath()
        {
            return Is64Bit() ? "WOW6432Node\\" : string.Empty;
        } 
        
        private static bool RegistryClassesRootKeyExists(string path, string key)
        {
            try
            {
                var subKey = Registry.ClassesRoot.OpenSubKey(path);
                return  subKey != null && subKey.GetSubKeyNames().Any(k => k.StartsWith(key));
            }
            catch
            {
                return false;
            }
        }
        
        private static string GetLocalMachinePathKeyValue(string path, string name)
        {
            try
            {
                var key = Registry.LocalMachine.OpenSubKey(path);
                if (key == null)
                {
                    return string.Empty;
                }
                var value = key.GetValue(name);
                return value == null ? string.Empty : value.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }
        
        private static bool Is64Bit()
        {
            return IntPtr.Size == 8;
        }
        
    }
}
