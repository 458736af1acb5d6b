/*
 * The OCF runner's tool names by full culture string (such as "en-US"); a culture not listed
 * falls back to the test's own name.
 */
using System.Collections.Generic;

namespace WelroLia
{
    public static class OcfTestDictionaries
    {
        public static Dictionary<string, string> acAdapterTestDictionary = new Dictionary<string, string> { { "en-US", "AC Adapter Test" } };
        public static Dictionary<string, string> batteryToolName = new Dictionary<string, string> { { "en-US", "Battery Check" } };
        public static Dictionary<string, string> cpuStressComponentTestDictionary = new Dictionary<string, string> { { "en-US", "CPU Stress Test" } };
        public static Dictionary<string, string> cpuStressComponentTestFastDictionary = new Dictionary<string, string> { { "en-US", "Fast CPU Stress Test" } };
        public static Dictionary<string, string> diskReadVerifyDictionary = new Dictionary<string, string> { { "en-US", "Disk Read Verify" } };
        public static Dictionary<string, string> irqTestDictionary = new Dictionary<string, string> { { "en-US", "IRQ Test" } };
        public static Dictionary<string, string> romTestDictionary = new Dictionary<string, string> { { "en-US", "ROM Test" } };
        public static Dictionary<string, string> shortDstToolName = new Dictionary<string, string> { { "en-US", "Short Drive Self-Test" } };
        public static Dictionary<string, string> videoExtendedMemoryCheckDictionary = new Dictionary<string, string> { { "en-US", "Video Extended Memory Check" } };
        public static Dictionary<string, string> videoMemoryFastCheckDictionary = new Dictionary<string, string> { { "en-US", "Video Memory Fast Check" } };
    }
}
