/*
 * What the program knows of the machine it runs on: versions, serial number, BIOS, product and
 * model read through WMI, the disks and batteries the tests are built for, and the language the
 * page is shown in. One instance serves the whole program.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ToolFrameworkPackage
{
    public class SystemInfo : ISystemInfo, ILocalizedSystemInfo, ICeementSystem, ILocalizeContext, IDisposable
    {
        static readonly Lazy<SystemInfo> instance = new Lazy<SystemInfo>(() => new SystemInfo());
        public static SystemInfo Instance => instance.Value;

        SystemInfo()
        {
            Platform = new Platform(this);
            ApplicationVersion = ApplicationVersion.FromAssembly(Assembly.GetExecutingAssembly());
            InitiateHardwareScan().Wait();
        }

        public Platform Platform { get; }
        public ApplicationVersion ApplicationVersion { get; }
        public DateTime ApplicationStartTime { get; } = DateTime.Now;
        public bool IsDeveloperFlag => Environment.GetEnvironmentVariable("WELROLIA_DEVELOPER") == "1";
        public string Language { get; set; } = "English";
        public string SerialNumber { get; private set; } = "Unknown";
        public string BiosVersion { get; private set; } = "Unknown";
        public string Product { get; private set; } = string.Empty;
        public SystemInformation SystemInformation { get; private set; } = new SystemInformation();
        public bool HPPlatformDetected => !string.IsNullOrEmpty(Product);
        public IEnumerable<string> HardDrive { get; private set; } = new List<string>();
        public IEnumerable<IBattery> Battery { get; private set; } = new List<IBattery>();

        public IDictionary<string, string> LocalizedSystemInfo => new Dictionary<string, string>
        {
            { "Product name", SystemInformation.Model },
            { "Product number", Product },
            { "Serial number", SerialNumber },
            { "BIOS version", BiosVersion },
            { "Operating system", SystemInformation.InstalledOSVersion },
            { "Version", ApplicationVersion.ToString() }
        };

        public void SetProjectInfo(string projectStartDate, int sprintDurationInDays)
        {
            ApplicationVersion.SetProjectInfo(DateTime.Parse(projectStartDate, System.Globalization.CultureInfo.InvariantCulture), sprintDurationInDays);
        }

        /// <summary>Reads the machine's identity, disks and batteries again.</summary>
        public Task InitiateHardwareScan()
        {
            return Task.Run(() =>
            {
                var wmi = Platform.WmiHandle;
                string First(string cls, string property) =>
                    wmi.Query(@"root\cimv2", $"SELECT {property} FROM {cls}").Select(o => o.TryGetValue(property, out var v) ? v?.ToString()?.Trim() : null).FirstOrDefault(v => !string.IsNullOrEmpty(v));

                SerialNumber = First("Win32_BIOS", "SerialNumber") ?? SerialNumber;
                BiosVersion = First("Win32_BIOS", "SMBIOSBIOSVersion") ?? BiosVersion;
                Product = First("Win32_ComputerSystem", "SystemSKUNumber") ?? Product;
                SystemInformation = new SystemInformation
                {
                    Model = First("Win32_ComputerSystem", "Model"),
                    ProductId = First("Win32_BaseBoard", "Product"),
                    FamilyType = First("Win32_ComputerSystem", "SystemFamily"),
                    InstalledOSVersion = First("Win32_OperatingSystem", "Caption"),
                    ServiceVersion = First("Win32_OperatingSystem", "ServicePackMajorVersion"),
                    BuildVersion = First("Win32_OperatingSystem", "BuildNumber")
                };
                HardDrive = wmi.Query(@"root\cimv2", "SELECT DeviceID FROM Win32_DiskDrive").Select(d => d["DeviceID"]?.ToString()).ToList();
                Battery = wmi.Query(@"root\cimv2", "SELECT * FROM Win32_Battery").Select(b => (IBattery)new Battery(b)).ToList();
            });
        }

        public void Dispose() { }
    }

    public class Battery : IBattery
    {
        public Battery(IDictionary<string, object> properties)
        {
            object Get(string name) => properties.TryGetValue(name, out var v) ? v : null;
            DeviceId = Get("DeviceID")?.ToString();
            Name = Get("Name")?.ToString();
            EstimatedChargeRemaining = Convert.ToInt32(Get("EstimatedChargeRemaining") ?? 0);
            Status = Convert.ToInt32(Get("BatteryStatus") ?? 0);
        }

        public string DeviceId { get; }
        public string Name { get; }
        public int EstimatedChargeRemaining { get; }
        public int Status { get; }
    }
}
