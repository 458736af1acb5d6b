/*
 * The Windows platform the framework runs on: where the program keeps its data and logs, the
 * tools registered for discovery, and WMI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading.Tasks;

namespace ToolFrameworkPackage
{
    public class Platform : IPlatform, ILoadableToolManager, IWmiManager
    {
        readonly SystemInfo systemInfo;
        readonly Dictionary<string, List<ILoadableTool>> discoveryTools = new Dictionary<string, List<ILoadableTool>>();

        public Platform(SystemInfo systemInfo)
        {
            this.systemInfo = systemInfo;
        }

        public string AppDataPath { get; } = Environment.GetEnvironmentVariable("WELROLIA_DATA") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXVEVO Diagnostics");

        public bool IsRunningAsUWP => AppDomain.CurrentDomain.BaseDirectory.IndexOf("WindowsApps", StringComparison.OrdinalIgnoreCase) >= 0;

        public IWmi WmiHandle { get; } = new Wmi();

        public string GetProgramName() => Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>AppData\serial[_cso]\BIOS version\program name plus the extension.</summary>
        public string GetFullLogPath(string cso, string extension)
        {
            var folder = Path.Combine(AppDataPath, systemInfo.SerialNumber + (string.IsNullOrEmpty(cso) ? "" : "_" + cso), systemInfo.BiosVersion);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, GetProgramName() + extension);
        }

        public void WriteLogFile(string text, string cso, string extension)
        {
            File.WriteAllText(GetFullLogPath(cso, extension), text);
        }

        public Task RegisterDiscoveryTool(string itemType, ILoadableTool tool)
        {
            lock (discoveryTools)
            {
                if (!discoveryTools.TryGetValue(itemType, out var tools))
                    discoveryTools[itemType] = tools = new List<ILoadableTool>();
                tools.Add(tool);
            }
            return Task.CompletedTask;
        }
    }

    public class Wmi : IWmi
    {
        public IEnumerable<IDictionary<string, object>> Query(string scope, string query)
        {
            var results = new List<IDictionary<string, object>>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                        results.Add(item.Properties.Cast<PropertyData>().ToDictionary(p => p.Name, p => p.Value));
                }
            }
            catch (Exception)
            {
                // No WMI, or no such class here: nothing is known of it.
            }
            return results;
        }
    }
}
