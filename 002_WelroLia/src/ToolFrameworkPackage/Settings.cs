/*
 * The program's settings, kept as JSON in the application data folder. The page reads them through
 * api/settings and posts changed ones back to the same file.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ToolFrameworkPackage
{
    public class Settings
    {
        /// <summary>The file these settings were read from and are written to.</summary>
        [JsonIgnore]
        public string FileName { get; set; }

        /// <summary>In repair mode tools are also loaded from the search paths.</summary>
        public bool RepairMode { get; set; }
        public List<string> SearchPaths { get; set; } = new List<string>();
        /// <summary>The shared folder the manual repair log is written to.</summary>
        public string RepairLogFolder { get; set; }
        /// <summary>Where telemetry events are sent.</summary>
        public string TelemetryUrl { get; set; }
        /// <summary>The help and support site that customer feedback is sent to.</summary>
        public string HelpAndSupportUrl { get; set; }
        /// <summary>The commodity tracking service that failure ids are looked up at.</summary>
        public string CommodityTrackingUrl { get; set; }

        /// <summary>The settings the program starts with, read once.</summary>
        public static Settings Current => current.Value;
        static readonly System.Lazy<Settings> current = new System.Lazy<Settings>(() => Create(SystemInfo.Instance.Platform, string.Empty));

        public static Settings Create(IPlatform platform, string cso)
        {
            var fileName = Path.Combine(platform.AppDataPath, "settings.json");
            var settings = File.Exists(fileName) ? JsonConvert.DeserializeObject<Settings>(File.ReadAllText(fileName)) : new Settings();
            settings.FileName = fileName;
            settings.RepairLogFolder = settings.RepairLogFolder ?? Path.Combine(platform.AppDataPath, "RepairLog");
            Directory.CreateDirectory(settings.RepairLogFolder);
            return settings;
        }
    }
}
