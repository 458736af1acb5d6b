/*
 * Stand-in for WMI (System.Management), which Mono does not implement. Compiled into the program
 * where the OS is not Windows, so these types take the place of the framework's. A query
 * "SELECT ... FROM <class>" is answered from the running system (/sys, /proc, /etc/os-release)
 * for the classes the program reads; other classes answer with no objects.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class PropertyData
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(Dictionary<string, object> values)
        {
            Properties = values.Select(v => new PropertyData { Name = v.Key, Value = v.Value }).ToList();
        }

        public List<PropertyData> Properties { get; }

        public object this[string name] => Properties.FirstOrDefault(p => p.Name == name)?.Value;
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> values) : base(values) { }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementBaseObject> objects)
        {
            this.objects = objects.ToList();
        }

        public int Count => objects.Count;
        public IEnumerator<ManagementBaseObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => objects.GetEnumerator();
        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string query) : this(null, query) { }

        public ManagementObjectSearcher(ObjectQuery query) : this(null, query.QueryString) { }

        public ManagementObjectSearcher(string scope, string query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            string cls = Regex.Match(query, @"FROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            return new ManagementObjectCollection(Objects(cls).Select(o => new ManagementObject(o)));
        }

        public void Dispose() { }

        private static string Read(string path)
        {
            try { return File.Exists(path) ? File.ReadAllText(path).Trim() : null; } catch { return null; }
        }

        private static string Dmi(string name) => Read("/sys/class/dmi/id/" + name);

        private static IEnumerable<Dictionary<string, object>> Objects(string cls)
        {
            switch (cls.ToLowerInvariant())
            {
                case "win32_bios":
                    yield return new Dictionary<string, object> { { "SerialNumber", Dmi("product_serial") }, { "SMBIOSBIOSVersion", Dmi("bios_version") } };
                    break;
                case "win32_computersystem":
                    yield return new Dictionary<string, object> { { "Manufacturer", Dmi("sys_vendor") }, { "Model", Dmi("product_name") },
                        { "SystemSKUNumber", Dmi("product_sku") }, { "SystemFamily", Dmi("product_family") } };
                    break;
                case "win32_baseboard":
                    yield return new Dictionary<string, object> { { "Product", Dmi("board_name") } };
                    break;
                case "win32_computersystemproduct":
                    yield return new Dictionary<string, object> { { "UUID", Dmi("product_uuid") }, { "Name", Dmi("product_name") } };
                    break;
                case "win32_operatingsystem":
                    string release = Read("/etc/os-release") ?? string.Empty;
                    yield return new Dictionary<string, object>
                    {
                        { "Caption", Regex.Match(release, "PRETTY_NAME=\"?([^\"\n]*)").Groups[1].Value },
                        { "Version", Environment.OSVersion.Version.ToString() },
                        { "BuildNumber", Environment.OSVersion.Version.Build.ToString() },
                        { "OSArchitecture", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit" },
                        { "OperatingSystemSKU", 0 },
                        { "ServicePackMajorVersion", 0 }
                    };
                    break;
                case "win32_diskdrive":
                    foreach (var disk in Directory.Exists("/sys/block") ? Directory.GetDirectories("/sys/block") : new string[0])
                    {
                        if (File.Exists(Path.Combine(disk, "device", "model")) || !Regex.IsMatch(Path.GetFileName(disk), "^(loop|ram|zram)"))
                            yield return new Dictionary<string, object> { { "DeviceID", "/dev/" + Path.GetFileName(disk) } };
                    }
                    break;
                case "win32_battery":
                    foreach (var supply in Directory.Exists("/sys/class/power_supply") ? Directory.GetDirectories("/sys/class/power_supply") : new string[0])
                    {
                        if (Read(Path.Combine(supply, "type")) != "Battery") continue;
                        string status = Read(Path.Combine(supply, "status"));
                        yield return new Dictionary<string, object>
                        {
                            { "DeviceID", Path.GetFileName(supply) },
                            { "Name", Read(Path.Combine(supply, "model_name")) },
                            { "EstimatedChargeRemaining", int.TryParse(Read(Path.Combine(supply, "capacity")), out int capacity) ? capacity : 0 },
                            { "BatteryStatus", status == "Discharging" ? 1 : 2 }
                        };
                    }
                    break;
                case "win32_processor":
                    var first = CpuTimes();
                    Threading.Thread.Sleep(250);
                    var second = CpuTimes();
                    long total = second[0] - first[0], idle = second[1] - first[1];
                    yield return new Dictionary<string, object> { { "LoadPercentage", total <= 0 ? 0 : (int)(100 * (total - idle) / total) } };
                    break;
                case "msacpi_thermalzonetemperature":
                    foreach (var zone in Directory.Exists("/sys/class/thermal") ? Directory.GetDirectories("/sys/class/thermal", "thermal_zone*") : new string[0])
                    {
                        // Millidegrees Celsius on Linux, tenths of kelvin in WMI.
                        if (long.TryParse(Read(Path.Combine(zone, "temp")), out long milli))
                            yield return new Dictionary<string, object> { { "CurrentTemperature", (int)Math.Round(milli / 100.0 + 2731.5) } };
                    }
                    break;
            }
        }

        /// <summary>The processors' total and idle (with I/O wait) time from /proc/stat.</summary>
        private static long[] CpuTimes()
        {
            var times = (Read("/proc/stat") ?? "cpu").Split('\n')[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Skip(1).Take(8).Select(long.Parse).ToArray();
            return new[] { times.Sum(), times.Skip(3).Take(2).Sum() };
        }
    }
}
