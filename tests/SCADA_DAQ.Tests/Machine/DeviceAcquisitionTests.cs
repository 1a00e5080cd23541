using Newtonsoft.Json.Linq;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// The program as the README starts it, with the shipped DeviceCfg.json (one simulated device), reached over RPC.
    /// </summary>
    public class DeviceAcquisitionTests
    {
        [Fact]
        public void SimulatedDeviceFromDeviceCfgIsScannedConnectedAndTakesWrittenValues()
        {
            using (var program = new MachineProgram())
            {
                program.Start();

                var info = (JObject)program.Rpc("GetMachineRunInfo", new JObject())["Data"][0];
                Assert.Equal("SimDevice", (string)info["DeviceID"]);
                Assert.True((bool)info["Simulated"]);

                Assert.True((bool)program.Rpc("WriteSignalReg", "SimDevice", "4X1", "123")["Data"]);
                var first = (JObject)program.Rpc("GetListenReg", "SimDevice")["Data"];
                Assert.Equal("123", (string)first["4X1"]["Reading"]);
                Thread.Sleep(1500);
                var second = (JObject)program.Rpc("GetListenReg", "SimDevice")["Data"];
                Assert.True((long)second["Sys_TotalScanCount"]["Value"] > (long)first["Sys_TotalScanCount"]["Value"]);

                info = (JObject)program.Rpc("GetMachineRunInfo", new JObject())["Data"][0];
                Assert.Equal(1, (int)info["ConnectState"]);   // Connected
                Assert.Equal(2, (int)info["DeviceRunState"]); // Auto
            }
        }
    }
}
