using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace WelroLia
{
    public static class CommandLine
    {
        /// <summary>
        /// Holds the full array from Environment.GetCommandLineArgs, whose first element is the
        /// program itself; IsValid skips that element by matching processName.
        /// </summary>
        static string[] args;
        static string processName;
        /// <summary>
        /// The '&amp;'-split entries of the first dorlabex argument, or an empty array when there
        /// is none or it carries no parameters.
        /// </summary>
        static string[] customProtocolParameters;
        /// <summary>
        /// Each row is {type, name}. Matching uses only index 1, and index 0 appears only in the
        /// usage text.
        /// </summary>
        static List<string[]> validParameters;

        public static bool Valid;

        public static bool FST;
        public static bool XST;
        public static bool BatteryTest;
		public static bool FastSystemTests;
        public static bool Hide;
        public static bool Kill;
        public static bool Register;
        public static bool ShortDst;
        public static bool Unregister;
        public static bool ABO;
        public static bool BCF;
        public static bool BHM1;
        public static bool BHM2;
        public static bool BatteryStatusError;
        public static bool BatteryStatusTest;
        public static bool LaunchUI;
        public static bool MonitorTests;
        public static bool SmartCheckError;
        public static bool SmartCheckTest;

        public static int LaunchPoint;

        public static string RunTests;
        public static string SessionID;

        public static bool TestsToRun;

        /// <summary>
        /// Determines if command line is valid
        /// </summary>
        private static bool IsValid()
        {
            foreach (string arg in args)
            {
                // Don't evaluate process name
                if (arg.Contains(processName, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                if (arg.StartsWith("dorlabex:", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!CustomProtocolParameterIsValid(arg))
                    {
                        return false;
                    }
                }
                else if (arg.StartsWith("-", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!DashParameterIsValid(arg))
                    {
                        return false;
                    }
                }
                else
                {
                    // An argument that is neither a protocol URL nor a dash option makes the whole
                    // command line invalid.
                    return false;
                }
            }

            return true;
        }

        public static string[] GetUsageData()
        {
            List<string> usageData = new List<string>();
            usageData.Add("DORLABEX URL -------------------------------------");
            foreach (string[] param in validParameters)
            {
                // Each table row becomes a line such as ". bool : shortdst".
                usageData.Add(string.Format(". {0} : {1}", param[0], param[1]));
            }

            usageData.Add("Examples:");
            usageData.Add(processName + " -register");
            usageData.Add(processName + " -unregister");
            usageData.Add("dorlabex://shortdst=true&launchpoint=1&sessionid=1234");
            usageData.Add("dorlabex://batterytest=true&launchpoint=1&sessionid=1234");

            return usageData.ToArray();
        }

        /// <summary>
        /// Gets mBool value of command line parameter
        /// </summary>
        private static bool GetBoolParameterValue(string param)
        {
            if (!Valid)
            {
                return false;
            }

            // A "name=value" entry wins. "hide=true" gives true, but "hide=yes" or "hide=" gives
            // false because bool.TryParse fails, and the bare and dash forms are then not
            // consulted.
            string customProtocolParameter = customProtocolParameters.FirstOrDefault(a => a.StartsWith(param + "=", StringComparison.InvariantCultureIgnoreCase));
            if (customProtocolParameter != null)
            {
                if (bool.TryParse(customProtocolParameter.Substring(param.Length + 1), out bool outputBool))
                {
                    return outputBool;
                }
                else
                {
                    return false;
                }
            }

            // A bare entry such as "hide" counts as true.
            customProtocolParameter = customProtocolParameters.FirstOrDefault(a => a.Equals(param, StringComparison.InvariantCultureIgnoreCase));
            if (customProtocolParameter != null)
            {
                return true;
            }

            // Only the exact dash form "-hide" matches here. "-hide=true" is not matched, so it
            // yields false.
            return args.Contains("-" + param, StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Gets mInteger value of command line parameter
        /// </summary>
        private static int GetIntegerParameterValue(string param)
        {
            if (!Valid)
            {
                return 0;
            }

            string customProtocolParameter = customProtocolParameters.FirstOrDefault(a => a.StartsWith(param + "=", StringComparison.InvariantCultureIgnoreCase));
            if (customProtocolParameter != null)
            {
                // Substring skips the name and the '='. For "launchpoint=3" that is 12 characters,
                // which leaves "3". A non-numeric value gives 0, the same as absence.
                if (int.TryParse(customProtocolParameter.Substring(param.Length + 1), out int outputInt))
                {
                    return outputInt;
                }
                else
                {
                    return 0;
                }
            }

            string value = args.FirstOrDefault(a => a.StartsWith("-" + param + "=", StringComparison.InvariantCultureIgnoreCase));
            if (value != null)
            {
                // Length + 2 also skips the leading dash, so "-launchpoint=7" becomes "7".
                if (int.TryParse(value.Substring(param.Length + 2), out int outputInt))
                {
                    return outputInt;
                }
                else
                {
                    return 0;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets mString value of command line parameter
        /// </summary>
        private static string GetStringParameterValue(string param)
        {
            if (!Valid)
            {
                return string.Empty;
            }

            string customProtocolParameter = customProtocolParameters.FirstOrDefault(a => a.StartsWith(param + "=", StringComparison.InvariantCultureIgnoreCase));
            if (customProtocolParameter != null)
            {
                // The value is returned as written, with no URL decoding, so "sessionid=1234"
                // gives "1234". RunTests and SessionID are therefore empty, never null, when the
                // option is absent.
                return customProtocolParameter.Substring(param.Length + 1);
            }

            string value = args.FirstOrDefault(a => a.StartsWith("-" + param + "=", StringComparison.InvariantCultureIgnoreCase));
            if (value != null)
            {
                return value.Substring(param.Length + 2);
            }

            return string.Empty;
        }

        /// <summary>
        /// Extracts the custom protocol parameters from the command line
        /// </summary>
        private static string[] GetCustomProtocolParameters()
        {
            // Only the first argument starting with "dorlabex:" is used; later ones are ignored
            // here.
            string value = args.FirstOrDefault(a => a.StartsWith("dorlabex:", StringComparison.InvariantCultureIgnoreCase));
            if (string.IsNullOrEmpty(value))
            {
                return new string[0];
            }

            if (value.Equals("dorlabex:", StringComparison.InvariantCultureIgnoreCase) || value.Equals("dorlabex:///", StringComparison.InvariantCultureIgnoreCase)
                || !value.StartsWith("dorlabex://", StringComparison.InvariantCultureIgnoreCase))
            {
                return new string[0];
            }

            var customProtocolParameters = value.Substring("dorlabex://".Length);
            if (customProtocolParameters.EndsWith("/"))
            {
                customProtocolParameters = customProtocolParameters.Remove(customProtocolParameters.Length - 1);
            }

            return customProtocolParameters.Split('&');
        }

        /// <summary>
        /// Determines if custom protocol parameter is valid
        /// </summary>
        private static bool CustomProtocolParameterIsValid(string arg)
        {
            if (!arg.StartsWith("dorlabex:", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            if (!arg.Equals("dorlabex:", StringComparison.InvariantCultureIgnoreCase)
                && !arg.Equals("dorlabex:///", StringComparison.InvariantCultureIgnoreCase)
                && !arg.StartsWith("dorlabex://", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            if (arg.Equals("dorlabex:", StringComparison.InvariantCultureIgnoreCase)
                || arg.Equals("dorlabex:///", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            var parameters = arg.Substring("dorlabex://".Length);
            if (parameters.EndsWith("/"))
            {
                parameters = parameters.Remove(parameters.Length - 1);
            }

            var customProtocolParameters = parameters.Split('&');
            for (int cup = 0; cup < customProtocolParameters.Length; cup++)
            {
                var currentParameter = customProtocolParameters[cup];
                // Each entry must equal a table name or start with "name=", ignoring case. An
                // empty entry from "&&" or a trailing '&' fails. Values are not checked, so
                // "launchpoint=abc" passes here and is read later as 0.
                if (!validParameters.Any(s => currentParameter.Equals(s[1], StringComparison.InvariantCultureIgnoreCase))
                    && !validParameters.Any(s => currentParameter.StartsWith(string.Format("{0}=", s[1]), StringComparison.InvariantCultureIgnoreCase)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates dash parameters.
        /// </summary>
        private static bool DashParameterIsValid(string arg)
        {
            // The first test is a case-sensitive substring match with no position check, so
            // "-hide" and "-xhidex" pass. "-Hide" fails unless it is written as "-Hide=value",
            // which the case-insensitive second test accepts.
            if (!validParameters.Any(s => arg.Contains(s[1])) && !validParameters.Any(s => arg.StartsWith(string.Format("-{0}=", s[1]), StringComparison.InvariantCultureIgnoreCase)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Order matters here. args and processName must be set before the protocol entries are
        /// extracted, the table must exist before IsValid runs, and Valid must be set before any
        /// value getter reads it.
        /// </summary>
        static CommandLine()
        {
            args = System.Environment.GetCommandLineArgs();
            processName = Process.GetCurrentProcess().ProcessName;
            customProtocolParameters = GetCustomProtocolParameters();
            validParameters = new List<string[]> {
                new string[] { "bool", "shortdst" },
                new string[] { "bool", "batterytest" },
                new string[] { "bool", "fst"  },
                new string[] { "bool", "xst" },
				new string[] { "bool", "fastsystemtests" },
                new string[] { "bool", "hide" },
                new string[] { "bool", "kill" },
                new string[] { "bool", "register" },
                new string[] { "bool", "unregister" },
                new string[] { "bool", "abo" },
                new string[] { "bool", "bcf" },
                new string[] { "bool", "bhm1" },
                new string[] { "bool", "bhm2" },
                new string[] { "bool", "batterystatuserror" },
                new string[] { "bool", "batterystatustest" },
                new string[] { "bool", "launchui" },
                new string[] { "bool", "monitortests" },
                new string[] { "bool", "smartcheckerror" },
                new string[] { "bool", "smartchecktest" },
                new string[] { "int", "launchpoint" },
                new string[] { "string", "runtests" },
                new string[] { "string", "sessionid" }
            };

            CommandLine.Valid = IsValid();

            CommandLine.FST = GetBoolParameterValue("fst");
            CommandLine.XST = GetBoolParameterValue("xst");
            CommandLine.BatteryTest = GetBoolParameterValue("batterytest");
			CommandLine.FastSystemTests = GetBoolParameterValue("fastsystemtests");
            CommandLine.Hide = GetBoolParameterValue("hide");
            CommandLine.Kill = GetBoolParameterValue("kill");
            CommandLine.Register = GetBoolParameterValue("register");
            CommandLine.ShortDst = GetBoolParameterValue("shortdst");
            CommandLine.Unregister = GetBoolParameterValue("unregister");
            CommandLine.ABO = GetBoolParameterValue("abo");
            CommandLine.BCF = GetBoolParameterValue("bcf");
            CommandLine.BHM1 = GetBoolParameterValue("bhm1");
            CommandLine.BHM2 = GetBoolParameterValue("bhm2");
            CommandLine.BatteryStatusError = GetBoolParameterValue("batterystatuserror");
            CommandLine.BatteryStatusTest = GetBoolParameterValue("batterystatustest");
            CommandLine.LaunchUI = GetBoolParameterValue("launchui");
            CommandLine.MonitorTests = GetBoolParameterValue("monitortests");
            CommandLine.SmartCheckError = GetBoolParameterValue("smartcheckerror");
            CommandLine.SmartCheckTest = GetBoolParameterValue("smartchecktest");

            CommandLine.LaunchPoint = GetIntegerParameterValue("launchpoint");

            CommandLine.RunTests = GetStringParameterValue("runtests");
            CommandLine.SessionID = GetStringParameterValue("sessionid");

            // Only these seven flags count. Hide, Kill, Register, LaunchUI and the other flags
            // alone leave TestsToRun false.
            CommandLine.TestsToRun = (CommandLine.BatteryTest || CommandLine.ShortDst || CommandLine.FST || CommandLine.XST
                || CommandLine.MonitorTests || CommandLine.BatteryStatusTest || CommandLine.SmartCheckTest);
        }
    }
}
