using Newtonsoft.Json.Linq;
using Opc.Ua;
using SCADA.CommonLib.Data.DIL;
using SCADA.OpcUa;
using SCADA_DAQ.Plugin.Core.Service;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.Device;
using SCADA_DAQ.Plugin.Machine.OpcUa;
using SCADA_DAQ.Tests.Core;
using SCADA_DAQ.Tests.Drivers;
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// The OPC UA server service, started by ServiceHost after the machine server, publishes the simulated device's
    /// registers on its in-process stand-in and stops when the machine server stops; an OPC UA device of DeviceCfg.json
    /// reads them from that server at the address its ComInfo names.
    /// </summary>
    [Collection("Core")]
    public class OpcUaServerTests
    {
        [Fact]
        public void PublishesTheSimulatedDevicesRegistersAndStopsWithTheMachineServer()
        {
            using (var app = new CoreTestApp())
            {
                app.RuntimeInfo.AlarmDB = app.RuntimeInfo.GlobalDB;
                int port = CoreTestApp.FreePort();
                var cfg = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceCfg.json")));
                ((JArray)cfg["Devices"]).Add(JObject.FromObject(new { UID = "ua", DeviceID = "UaDevice", DeviceType = typeof(BaseIODevice).FullName, Protocol = typeof(OpcUaDevice).FullName, CommWay = "SCADA.Comm.OpcUaComm",
                    ComInfo = new { CommType = "SCADA.Comm.OpcUaComm", ServerAddress = "opc.tcp://localhost:" + port }, ListenReg = "ns=2;s=SCADA/SimDevice/4X1", PollRate = 200 }));
                app.SystemConfig.DeviceCfgFile = Path.Combine(app.Folder, "DeviceCfg.json");
                File.WriteAllText(app.SystemConfig.DeviceCfgFile, cfg.ToString());
                var db = (BaseDB)app.RuntimeInfo.LocalAppDB;
                db.SO.ExecuteNonQuery("DELETE FROM Sys_Service");
                Assert.True(db.SO.ExecuteNonQuery("INSERT INTO Sys_Service (ServiceName_Str, ServiceType_Str, StartSquence_Int, ServiceConfig_Str, IsEnable_Bit) VALUES ('machine', @m, 1, NULL, 1), ('opcua', @o, 2, @c, 1)",
                    new SQLiteParameter("@m", typeof(MachineServer).FullName), new SQLiteParameter("@o", typeof(OpcUaServer).FullName), new SQLiteParameter("@c", "{\"Port\":" + port + "}")).IsSucceed);
                app.ServiceHost = ServiceHost.Instance;
                string url = "opc.tcp://localhost:" + port;
                try
                {
                    Assert.True(ServiceHost.Instance.Start(app));
                    var machineServer = MachineServer.GetInstance();
                    var service = ServiceHost.Instance.GetService<OpcUaServer>();
                    var device = machineServer.GetAllDevice().Single(t => t.DeviceID == "SimDevice");
                    var regs = device.ListenReg.Values.Distinct().ToList();
                    Assert.NotEmpty(regs);
                    Assert.True(OpcDeviceTests.WaitFor(() => InProcessServer.Find(url) != null));
                    var client = new OpcUaClient();
                    client.ConnectServer(url);
                    string devicePath = "ns=2;s=SCADA/" + device.DeviceID;
                    Assert.True(OpcDeviceTests.WaitFor(() =>
                    {
                        client.Session.Browse(null, null, 0, new BrowseDescriptionCollection { new BrowseDescription { NodeId = new NodeId(devicePath) } }, out var browsed, out _);
                        return browsed[0].References.Select(t => t.DisplayName.Text).OrderBy(t => t).SequenceEqual(regs.Select(t => t.RegName).OrderBy(t => t));
                    }));
                    var tags = regs.Select(t => devicePath + "/" + t.RegName).ToArray();
                    Assert.All(client.ReadNodes(tags), t => Assert.Equal(0d, t.Value));

                    Assert.True(regs[1].WriteReg("12"));
                    Assert.True(OpcDeviceTests.WaitFor(() => 12d.Equals(client.ReadNodes(new[] { tags[1] })[0].Value)));
                    var uaReg = machineServer.GetAllDevice().Single(t => t.DeviceID == "UaDevice").ListenReg["ns=2;s=SCADA/SimDevice/4X1"];
                    // the device connected before the server started, and reconnects every 10 s
                    Assert.True(OpcDeviceTests.WaitFor(() => uaReg.Reading == "12", 15000), "the OPC UA device reads the server its ComInfo names");

                    Assert.True(machineServer.Stop());
                    Assert.False(service.IsRunning);
                    Assert.Null(InProcessServer.Find(url));
                }
                finally
                {
                    ServiceHost.Instance.Stop();
                }
            }
        }
    }
}
