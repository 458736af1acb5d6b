using System.Reflection;
using Newtonsoft.Json.Linq;
using SureCheck.Models;
using Xunit;

namespace WelroLia.Tests
{
    public class OcfTests
    {
        static StateDataResult Parse(string metadata)
        {
            var result = new StateDataResult();
            typeof(OcfTestRunner).GetMethod("ParseRecordMetadata", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { result, JObject.Parse(metadata) });
            return result;
        }

        [Fact]
        public void ToolMetadataBecomesTypedStateDataAndOtherMetadataIsKeptShortened()
        {
            var dst = Parse("{\"$type\":\"WelroLia.WinDSTMetaDataModel, Tools\",\"AvailableHdds\":[{\"DeviceId\":1,\"DriveLetter\":\"C:\",\"Model\":\"Disk\"}]}");
            Assert.Equal(1, dst.DSTData.DeviceCount);
            Assert.Equal("C:", dst.DSTData.AvailableHdds[0].DriveLetter);

            var ac = Parse("{\"$type\":\"WelroLia.ACPowerResultMetadataModel, Tools\",\"ACPowerState\":{\"IsConnected\":true,\"TriedAttempts\":2}}");
            Assert.True(ac.AcAdapterData.ACPowerState.IsConnected);
            Assert.Equal(2, ac.AcAdapterData.ACPowerState.TriedAttempts);

            var other = Parse("{\"log\":\"" + new string('a', 5000) + "\"}");
            Assert.Null(other.DSTData);
            Assert.Equal(4003, other.MetaData.Length);
        }
    }
}
