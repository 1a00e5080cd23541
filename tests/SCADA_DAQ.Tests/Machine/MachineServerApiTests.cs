using Newtonsoft.Json.Linq;
using SCADA.CommonLib.Helper;
using System.IO;
using System.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// The machine API of the running program over its RESTful RPC: run info, register reads and writes, alarms, constant
    /// registers, mini boards (one with a password), the transmit / database-sync monitors and the robot entry.
    /// </summary>
    public class MachineServerApiTests
    {
        internal static JToken Ok(JObject response)
        {
            Assert.True((bool)response["IsSucceed"], response.ToString());
            return response["Data"];
        }

        /// <summary>Adds to the program's DeviceCfg.json a Modbus-TCP device on the program's own Modbus slave.</summary>
        internal static JObject AddSlaveDevice(MachineProgram program)
        {
            var cfgFile = Path.Combine(program.Dir, "DeviceCfg.json");
            var cfg = JObject.Parse(File.ReadAllText(cfgFile));
            var device = (JObject)cfg["Devices"][0].DeepClone();
            device["UID"] = "slave-device";
            device["DeviceID"] = "SlaveDevice";
            device["Simulated"] = false;
            device["CommWay"] = "SCADA.Comm.TcpComm";
            device["ComInfo"] = new JObject { ["CommType"] = "SCADA.Comm.TcpComm", ["IPAddress"] = "127.0.0.1", ["Port"] = program.ModbusSlavePort };
            ((JArray)cfg["Devices"]).Add(device);
            File.WriteAllText(cfgFile, cfg.ToString());
            return cfg;
        }

        /// <summary>Waits until the program's Modbus-TCP device has connected to the slave.</summary>
        internal static void WaitSlaveConnected(MachineProgram program)
        {
            Assert.True(Wait.For(() => ((JArray)program.Rpc("GetMachineRunInfo", new JObject())["Data"])
                .Any(t => (string)t["DeviceID"] == "SlaveDevice" && (int)t["ConnectState"] == 1)), "slave device not connected");
        }

        [Fact]
        public void MachineApiAnswersOverRpc()
        {
            using (var program = new MachineProgram())
            {
                // a second board on the simulated device, opened with the MD5 of its password
                var cfg = AddSlaveDevice(program);
                ((JArray)cfg["MiniBoards"]).Add(JObject.Parse(@"{""BoardID"":""Locked"",""MachineId"":""SimDevice"",""Password"":""abc"",
                    ""MiniBoardItems"":[{""Key"":""k"",""LinkReg"":{""Variable"":""4X2""}}]}"));
                // a device on a channel the program cannot open (a TCP server session) has no comm
                var noComm = (JObject)cfg["Devices"][0].DeepClone();
                noComm["UID"] = "no-comm";
                noComm["DeviceID"] = "NoCommDevice";
                noComm["CommWay"] = "SCADA.Comm.TcpServerComm";
                ((JArray)cfg["Devices"]).Add(noComm);
                File.WriteAllText(Path.Combine(program.Dir, "DeviceCfg.json"), cfg.ToString());
                program.Start();
                WaitSlaveConnected(program);

                var info = Ok(program.Rpc("GetMachineServerInfo"));
                Assert.True(System.TimeSpan.Parse((string)info["MachineRunTime"]) >= System.TimeSpan.Zero);
                Assert.Equal("SimDevice", (string)Ok(program.Rpc("GetMachineRunInfo", new JObject()))[0]["DeviceID"]);
                Assert.Equal("NoCommDevice", (string)Ok(program.Rpc("GetMachineRunInfo", new JObject { ["DeviceId"] = "NoCommDevice" })).Single()["DeviceID"]);
                Assert.Equal("SCADA.Drive.Modbus.ModbusTcp", (string)Ok(program.Rpc("GetDeviceInfo", "NoCommDevice"))["MachineType"]);
                Assert.NotEmpty(Ok(program.Rpc("GetMachineQueryPage"))["mainTableColumns"]);

                // writes: the envelope says whether the write was done (through the slave for the Modbus device)
                Assert.True((bool)Ok(program.Rpc("WriteSignalReg", "SimDevice", "4X1", "123")));
                Assert.True((bool)Ok(program.Rpc("WriteSignalReg", "SimDevice", "4X2", "7")));
                Assert.True((bool)Ok(program.Rpc("WriteReg", "SlaveDevice", "4X2", new[] { 7, 8 })));
                Assert.True((bool)Ok(program.Rpc("WriteMulReg", "SlaveDevice", new JObject { ["4X4"] = "5" })));
                Assert.True((bool)Ok(program.Rpc("SetBit", "SimDevice", "4X4")));
                Assert.Equal(1, (int)Ok(program.Rpc("GetListenReg", "SimDevice"))["4X4"]["Value"]);
                Assert.True((bool)Ok(program.Rpc("ResetBit", "SimDevice", "4X4")));
                var missing = program.Rpc("WriteSignalReg", "SimDevice", "NoSuchReg", "1");
                Assert.False((bool)missing["IsSucceed"]);
                Assert.Contains("寄存器不存在", (string)missing["Error"]["Message"]);
                Assert.False((bool)program.Rpc("SetBit", "NoDevice", "4X1")["IsSucceed"]);

                // reads
                Assert.Equal(0, (int)Ok(program.Rpc("GetListenReg", "SimDevice"))["4X4"]["Value"]);
                var read = Ok(program.Rpc("ReadMulReg", "SlaveDevice", new[] { "4X2", "4X3", "4X4" }));
                Assert.Equal(new[] { 7, 8, 5 }, new[] { (int)read["4X2"]["Value"], (int)read["4X3"]["Value"], (int)read["4X4"]["Value"] });
                read = Ok(program.Rpc("ReadNRegByCount", "SlaveDevice", "4X2", 3));
                Assert.Equal(new[] { 7, 8, 5 }, new[] { (int)read["4X2"]["Value"], (int)read["4X3"]["Value"], (int)read["4X4"]["Value"] });

                // alarms and constant registers (queries; the simulated device raises none)
                Assert.Empty(Ok(program.Rpc("GetAlarms", "SimDevice")));
                Assert.Empty(Ok(program.Rpc("GetDevicesAlarms", new JArray("SimDevice"))));
                Assert.NotNull(Ok(program.Rpc("GetHistoryAlarms", new JObject()))["Datas"]);
                Assert.NotNull(Ok(program.Rpc("GetConstRegInfo", new JObject()))["Datas"]);
                Assert.Equal("常量寄存器", (string)Ok(program.Rpc("GetConstRegQueryPage"))["pageConfig"]["pageTitle"]);

                // mini boards: the item's link resolves to the board's machine
                var board = Ok(program.Rpc("GetMiniBoard", "SimBoard"));
                Assert.Equal("123", (string)board["MiniBoardItems"]["4X1"]["Data"]["Reading"]);
                Assert.Equal("请输入密码访问看板", (string)Ok(program.Rpc("GetMiniBoard", "Locked"))["Message"]);
                Assert.Equal("密码错误，无法访问看板", (string)Ok(program.Rpc("GetMiniBoard", "Locked", "abc"))["Message"]);
                Assert.Equal("7", (string)Ok(program.Rpc("GetMiniBoard", "Locked", "abc".ToMD5()))["MiniBoardItems"]["k"]["Data"]["Reading"]);
                Assert.False((bool)program.Rpc("GetMiniBoard", "NoBoard")["IsSucceed"]);

                // monitors of the transmit and database-sync jobs (none configured) and their pages
                Assert.Empty(Ok(program.Rpc("GetDataTransmitTask", new JObject())));
                Assert.Empty(Ok(program.Rpc("GetDatabaseSyncTask", new JObject())));
                var syncPage = Ok(program.Rpc("GetDatabaseSyncQueryPage"));
                Assert.DoesNotContain("SrcPara", syncPage.ToString());
                Assert.Contains("Srcdb", syncPage["formItems"].ToString());

                var robot = program.Rpc("RobotSendMsg", "NoRobot", "hello", new JArray());
                Assert.False((bool)robot["IsSucceed"]);
                Assert.Equal("机器人资源没有找到", (string)robot["Error"]["Message"]);
            }
        }
    }
}
