/*
 * Property-only data classes for one tool result. StateDataResult carries the common result fields
 * plus optional nested payloads for several test kinds, and DSTData lists drives through
 * StateDataResultHdd. No member has logic, defaults or validation, so a nested payload left unset
 * stays null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ToolFrameworkPackage;

namespace SureCheck.Models
{
    public class StateDataResult
    {
        #region variables
        public List<string> Instances { get; set; }
        public string ErrorCode       { get; set; }
        public string FailureId       { get; set; }
        public string FormattedResult { get; set; }
        public Guid Id                { get; set; }
        public State Result           { get; set; }
        public int ResultCode         { get; set; }
        public int ResultType         { get; set; }
        public string ToolName        { get; set; }
        public string ToolVersion     { get; set; }

        #endregion

        /// <summary>
        /// These payload properties are independent, and nothing here stops several of them being
        /// set together.
        /// </summary>
        public DSTData DSTData { get; set; }
        public BatteryData  BatteryData { get; set; }
        public CPUData CPUData { get; set; }
        public NetData NetData { get; set; }
        public DiskReadData DiskReadData { get; set; }
        public CdmVideoDiagData CdmVideoDiagData { get; set; }
        public AcAdapterData AcAdapterData { get; set; }
        public string MetaData { get; set; }
    }

    public class DSTData
    {
        public WinDSTMetaDataModel.ToolNameModel TestName { get; set; }
        public int DeviceCount { get; set; }
        /// <summary>
        /// DeviceCount is a separate value and is not derived from the size of AvailableHdds.
        /// </summary>
        public List<StateDataResultHdd> AvailableHdds { get; set; }
    }

    public class BatteryData
    {
        public BatteryMetaDataModel.ToolNameModel TestName { get; set; }
        /// <summary>
        /// DeviceCount and DevicesSupported are strings here, unlike the int DSTData.DeviceCount.
        /// </summary>
        public string DeviceCount { get; set; }
        public string DevicesSupported { get; set; }
        public bool IsTestPassed { get; set; }
        /// <summary>
        /// Three Status and TestresultString pairs follow, one pair for each of the Primary, Second
        /// and Third prefixes.
        /// </summary>
        public string Primary_Status { get; set; }
        public string Primary_TestresultString { get; set; }
        public string Second_Status { get; set; }
        public string Second_TestresultString { get; set; }
        public string Third_Status { get; set; }
        public string Third_TestresultString { get; set; }
    }

    public class StateDataResultHdd
    {
        public int DeviceId { get; set; }
        public string DriveLetter { get; set; }
        public string Model       { get; set; }
        public string VolumeLabel { get; set; }
    }
}
