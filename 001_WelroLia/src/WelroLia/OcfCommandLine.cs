/*
 * Reads the process command line once, in the static constructor, finds a custom-scheme URL
 * argument, splits its query into name or name=value parts, and exposes each known option as a
 * public static field. Parsing runs in a fixed order: raw arguments, the split parameters, the
 * whitelist, the overall validity flag, and only then the typed values, because every getter reads
 * Valid. If any part of the URL is not on the whitelist, Valid stays false and every option keeps
 * its default of false, 0 or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelroLia
{
    /// <summary>
    /// <para>Defines the custom protocol parameters which can be passed on the command line to customize startup behavior.</para>
    /// </summary>
    /// <remarks>Example custom protocol: dorlabex://ocf?batterytest=true&amp;silentmode=true </remarks>
    public static class OcfCommandLine
    {
        /// <summary>
        /// Holds the raw arguments; the parameter parsing and the validity check each scan this.
        /// </summary>
        private static string[] args;
        private static string[] customProtocolParameters;

        /// <summary>
        /// The assignments below depend on each other, so reordering them breaks parsing: the
        /// validity check needs processName, customProtocolParameters and validParameters, and
        /// every typed getter returns its default while Valid is false.
        /// </summary>
        static OcfCommandLine()
        {
            args = Environment.GetCommandLineArgs();
            processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            customProtocolParameters = GetCustomProtocolParameters();
            // Each entry pairs a type label with a lowercase parameter name; matching uses only
            // the name, and the label only appears in the usage text.
            validParameters = new List<string[]>()
            {
                new[] {"bool", "batterytest"},
                new[] {"bool", "shortdst"},
                new[] {"bool", "fastsystemtests"},
                new[] {"bool", "videomemoryfastchecktest"},
                new[] {"bool", "videoextendedmemorychecktest"},
                new[] {"bool", "cpustresscomponenttest"},
                new[] {"bool", "cpustresscomponentfasttest"},
                new[] {"bool", "irqwiredtest"},
                new[] {"bool", "romwiredtest"},
                new[] {"bool", "irqwifitest"},
                new[] {"bool", "romwifitest"},
                new[] {"bool", "acadaptertest"},
                new[] {"bool", "diskreadverifytest"},
                new[] {"bool", "enablestatedata"},
                new[] {"bool", "silentmode"},
                new[] {"bool", "verbosemode"},
                new[] {"int", "launchpoint"},
                new[] {"string", "context"},
                new[] {"string", "countrycode"},
                new[] {"string", "languagecode"},
                new[] {"string", "sessionid"},
                new[] {"string", "source" }
            };
            // Must run before the getters below, which all short-circuit to defaults when Valid is
            // false.
            Valid = IsValid();

            BatteryTest = GetBoolParameterValue("batterytest");
            EnableStateData = GetBoolParameterValue("enablestatedata");
            FastSystemTests = GetBoolParameterValue("fastsystemtests");
            ShortDst = GetBoolParameterValue("shortdst");
            SilentMode = GetBoolParameterValue("silentmode");
            VerboseMode = GetBoolParameterValue("verbosemode");

            VideoMemoryFastCheckTest = GetBoolParameterValue("videomemoryfastchecktest");
            VideoExtendedMemoryCheckTest = GetBoolParameterValue("videoextendedmemorychecktest");
            CpuStressComponentTest = GetBoolParameterValue("cpustresscomponenttest");
            CpuStressComponentFastTest = GetBoolParameterValue("cpustresscomponentfasttest");
            IrqWiredTest = GetBoolParameterValue("irqwiredtest");
            RomWiredTest = GetBoolParameterValue("romwiredtest");
            IrqWifiTest = GetBoolParameterValue("irqwifitest");
            RomWifiTest = GetBoolParameterValue("romwifitest");
            AcAdapterTest = GetBoolParameterValue("acadaptertest");
            DiskReadVerifyTest = GetBoolParameterValue("diskreadverifytest");

            // A missing or non-numeric launchpoint gives 0, the same as an explicit launchpoint=0.
            LaunchPoint = GetIntegerParameterValue("launchpoint");
            Context = GetStringParameterValue("context");
            CountryCode = GetStringParameterValue("countrycode");
            LanguageCode = GetStringParameterValue("languagecode");
            SessionID = GetStringParameterValue("sessionid");
            Source = GetStringParameterValue("source");

            // True when at least one of the thirteen test flags is set; EnableStateData,
            // SilentMode and VerboseMode do not count as tests.
            TestsToRun = FastSystemTests || BatteryTest || ShortDst || 
                VideoMemoryFastCheckTest || VideoExtendedMemoryCheckTest || 
                CpuStressComponentTest || CpuStressComponentFastTest || 
                IrqWiredTest || RomWiredTest || IrqWifiTest || RomWifiTest || AcAdapterTest || DiskReadVerifyTest;
        }

        /// <summary>
        /// Returns the verdict for the first argument that carries either query prefix; arguments
        /// containing the process name, such as the executable path, are skipped, and with no match
        /// the result is false.
        /// </summary>
        private static bool IsValid()
        {
            foreach (string s in args)
            {
                if (s.Contains(processName, StringComparison.OrdinalIgnoreCase)) continue;
                // Only forms with a query marker pass here, so a bare scheme argument with no
                // query leaves Valid false.
                if (s.StartsWith("dorlabex://ocf?", StringComparison.OrdinalIgnoreCase) ||
                    s.StartsWith("dorlabex://ocf/?", StringComparison.OrdinalIgnoreCase))
                {
                    return CustomProtocolParameterIsValid(s);
                }
            }
            return false;
        }

        /// <summary>
        /// Builds help text from the whitelist, one line per parameter as type : name, followed by
        /// two sample URLs.
        /// </summary>
        public static string[] GetUsageData()
        {
            List<string> usage = new List<string>();
            usage.Add("DORLABEX OCF URL ---------------------------------");
            foreach (var param in validParameters)
            {
                usage.Add($". {param[0]} : {param[1]}");
            }
            usage.Add("Examples:");
            usage.Add("dorlabex://ocf?shortdst=true&silentmode=true&enablestatedata=true&verbosemode=true&launchpoint=1&context=IxtaRix&source=IxtaRix&sessionid=1234");
            usage.Add("dorlabex://ocf?batterytest=true&silentmode=false&enablestatedata=true&verbosemode=false&launchpoint=1&context=IxtaRix&source=IxtaRix&sessionid=1234");
            return usage.ToArray();
        }


        /// <summary>
        /// A parameter is true either from an explicit name=value that parses as a boolean or from
        /// a part that only mentions the name.
        /// </summary>
        private static bool GetBoolParameterValue(string param)
        {
            if (!Valid) return false;

            var foundValue = customProtocolParameters.FirstOrDefault(a => a.StartsWith($"{param}=", StringComparison.OrdinalIgnoreCase));
            if (foundValue != null)
            {
                bool boolValue;
                // bool.TryParse accepts true or false in any letter case, so silentmode=TRUE gives
                // true while silentmode=yes or silentmode=1 falls through to false.
                if (bool.TryParse(foundValue.Substring(param.Length + 1), out boolValue)) return boolValue;
                return false;
            }

            // Fallback for bare flags: for example the query batterytest&silentmode sets both
            // options to true. The check is a substring match, so any part whose text contains the
            // name counts.
            foundValue = customProtocolParameters.FirstOrDefault(a => a.Contains(param, StringComparison.OrdinalIgnoreCase));
            if (foundValue != null) return true;

            return false;
        }

        /// <summary>
        /// Only an explicit name=value form is read; a bare name gives 0.
        /// </summary>
        private static int GetIntegerParameterValue(string param)
        {
            if (!Valid) return 0;

            var foundValue = customProtocolParameters.FirstOrDefault(a => a.StartsWith($"{param}=", StringComparison.OrdinalIgnoreCase));
            if (foundValue != null)
            {
                int intValue;
                if (int.TryParse(foundValue.Substring(param.Length + 1), out intValue)) return intValue;
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Returns the raw text after the first equals sign with no URL decoding, so context=a%20b
        /// stays exactly that, and context= gives an empty string.
        /// </summary>
        private static string GetStringParameterValue(string param)
        {
            if (!Valid) return string.Empty;

            var foundValue = customProtocolParameters.FirstOrDefault(a => a.StartsWith($"{param}=", StringComparison.OrdinalIgnoreCase));

            if (foundValue != null) return foundValue.Substring(param.Length + 1);

            return string.Empty;
        }

        /// <summary>
        /// Strips the scheme prefix and a leading ? or /? and one trailing slash, then splits on
        /// ampersands. For example, the suffix /?shortdst=true&amp;silentmode/ becomes
        /// shortdst=true&amp;silentmode and then the two parts shortdst=true and silentmode.
        /// </summary>
        private static string[] GetCustomProtocolParameters()
        {
            // Takes the first argument with the scheme prefix; with none, an empty array is
            // returned and the getters find nothing.
            var arg = args.FirstOrDefault(a => a.StartsWith("dorlabex://ocf", StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(arg)) return new string[0];

            var parameters = arg.Substring("dorlabex://ocf".Length);
            if (parameters.StartsWith("?", StringComparison.OrdinalIgnoreCase)) parameters = parameters.Substring(1);
            if (parameters.StartsWith("/?", StringComparison.OrdinalIgnoreCase)) parameters = parameters.Substring(2);
            // Removing a trailing slash keeps it from sticking to the last value, for example
            // sessionid=1234/.
            if (parameters.EndsWith("/")) parameters = parameters.Remove(parameters.Length - 1);
            
            // An empty query still splits into one empty part, which the validity check rejects.
            return parameters.Split('&');
        }

        /// <summary>
        /// Any part that is neither an exact whitelisted name nor a whitelisted name followed by an
        /// equals sign invalidates the whole URL, so one unknown or misspelled option disables
        /// every option.
        /// </summary>
        private static bool CustomProtocolParameterIsValid(string arg)
        {
            if (!arg.StartsWith("dorlabex://ocf", StringComparison.OrdinalIgnoreCase)) return false;

            foreach (var parameter in customProtocolParameters)
            {
                // Both Any scans are evaluated because the non-short-circuit | is used; the result
                // equals a logical or of the two checks.
                if (!(validParameters.Any(s => parameter.Equals(s[1], StringComparison.OrdinalIgnoreCase)) |
                    validParameters.Any(s => parameter.StartsWith($"{s[1]}=", StringComparison.OrdinalIgnoreCase))))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The initializer runs before the static constructor body, so Valid is false until IsValid
        /// assigns it.
        /// </summary>
        public static bool Valid = false;

        public static bool BatteryTest;

        public static bool EnableStateData;

        public static bool FastSystemTests;

        public static bool ShortDst;

        public static bool SilentMode;

        public static bool VerboseMode;

        public static bool VideoMemoryFastCheckTest;

        public static bool VideoExtendedMemoryCheckTest;

        public static bool CpuStressComponentTest;

        public static bool CpuStressComponentFastTest;

        public static bool IrqWiredTest;

        public static bool RomWiredTest;

        public static bool IrqWifiTest;

        public static bool RomWifiTest;

        public static bool AcAdapterTest;

        public static bool DiskReadVerifyTest;

        public static int LaunchPoint;

        public static string Context;

        public static string CountryCode;

        public static string LanguageCode;

        public static string SessionID;

        public static string Source;

        public static bool TestsToRun;

        private static string processName;

        /// <summary>
        /// The only list used to accept parameters; a new option needs an entry here and a matching
        /// getter call in the constructor.
        /// </summary>
        private static List<string[]> validParameters;
    }
}
