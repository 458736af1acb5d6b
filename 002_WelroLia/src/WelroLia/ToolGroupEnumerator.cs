/*
 * Numbers the groups that diagnostic tests are sorted into, with explicit int values 0 through 16.
 */
namespace WelroLia
{
    /// <summary>
    /// Explicit values keep each group's number fixed even if members are reordered.
    /// </summary>
    public enum ToolGroupEnumerator : int
    {
        Generic = 0,
        Audio = 1,
        HardDriveSSD = 2,
        VideoDisplay = 3,
        PowerSource = 4,
        InputDevices = 5,
        WiredNetworking = 6,
        WirelessNetworking = 7,
        ProcessorMotherBoard = 8,
        Stressors = 9,
        Debug = 10,
        FastSystemTests = 11,
        ExtendedSystemTests = 12,
        Multimedia = 13,
        MediaStressWrapper = 14,
        Memory = 15,
        MonitoringTests = 16
    }
}
