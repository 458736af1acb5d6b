using System.Collections.Generic;

namespace SureCheck.Models
{
    /// <summary>
    /// Metadata that the diagnostic tools write into their results, read back by the result
    /// reporting and commodity tracking.
    /// </summary>
    public class WinDSTMetaDataModel
    {
        public class ToolNameModel
        {
            public string Name { get; set; }
        }

        public ToolNameModel TestName { get; set; }
        public List<StateDataResultHdd> AvailableHdds { get; set; }
    }

    public class BatteryMetaDataModel
    {
        public class ToolNameModel
        {
            public string Name { get; set; }
        }

        public ToolNameModel TestName { get; set; }
        public string DeviceCount { get; set; }
        public string DevicesSupported { get; set; }
        public bool IsTestPassed { get; set; }
        public string Primary_Status { get; set; }
        public string Primary_TestresultString { get; set; }
        public string Primary_BatteryCTNumber { get; set; }
        public string Second_Status { get; set; }
        public string Second_TestresultString { get; set; }
        public string Second_BatteryCTNumber { get; set; }
        public string Third_Status { get; set; }
        public string Third_TestresultString { get; set; }
        public string Third_BatteryCTNumber { get; set; }
    }

    public class CPUData
    {
        public string TestName { get; set; }
        public bool IsCancelled { get; set; }
        public string ToolError { get; set; }
    }

    public class NetData : CPUData { }

    public class CdmVideoDiagData : CPUData { }

    public class DiskReadData : CPUData
    {
        public int DriveIndex { get; set; }
    }

    public class CpuStressResultMetaDataModel : CPUData { }

    public class CdmNetDiagMetadataModel : CPUData { }

    public class CdmVideoDiagMetadataModel : CPUData { }

    public class DiskReadMetaDataModel : DiskReadData { }

    public class ACPowerEventArgsModel
    {
        public bool IsCancelled { get; set; }
        public bool IsConnected { get; set; }
        public int TriedAttempts { get; set; }
        public int MaximumAttempts { get; set; }
    }

    public class AcAdapterData
    {
        public string ACAdapterStatus { get; set; }
        public ACPowerEventArgsModel ACPowerState { get; set; }
    }

    public class ACPowerResultMetadataModel : AcAdapterData { }
}
