/*
 * Shared values and the WMI reads that the web API's feedback uses.
 */
using System.Collections.Generic;
using System.Linq;

namespace HPDiags
{
    public static class Common
    {
        public static class LaunchPoint
        {
            public const int None = 0;
        }
    }

    public static class WmiBase
    {
        public static IEnumerable<string> GetComputerSystemProductUuids()
        {
            return ToolFrameworkPackage.SystemInfo.Instance.Platform.WmiHandle.Query(@"root\cimv2", "SELECT UUID FROM Win32_ComputerSystemProduct")
                .Select(p => p.TryGetValue("UUID", out var uuid) ? uuid?.ToString() : null)
                .Where(u => !string.IsNullOrEmpty(u)).ToList();
        }
    }
}
