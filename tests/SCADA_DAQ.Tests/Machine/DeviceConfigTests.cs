using Newtonsoft.Json.Linq;
using SCADA;
using SCADA.Comm;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA.Drive.Modbus;
using SCADA.Drive.Remote;
using SCADA_DAQ.Plugin.Core.Service;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.Comm;
using SCADA_DAQ.Plugin.Machine.Device;
using SCADA_DAQ.Tests.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    internal static class Wait
    {
        public static bool For(Func<bool> condition, int timeoutMs = 15000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                try { if (condition()) return true; } catch (Exception) { }
                Thread.Sleep(100);
            }
            return condition();
        }
    }

    /// <summary>A remote device of another node: RpcRemoteDevice over RpcComm (WebSocket) to the running program.</summary>
    public class RemoteDeviceChannelTests
    {
        [Fact]
        public void RemoteDeviceOverWebSocketReadsAndWritesTheProgramsDevice()
        {
            using (var program = new MachineProgram())
            {
                MachineServerApiTests.AddSlaveDevice(program);
                program.Start();
                MachineServerApiTests.WaitSlaveConnected(program);
                var sql = File.ReadAllText(Path.Combine(program.Dir, "Database", "LocalApp.sql"));
                int wsPort = int.Parse(Regex.Match(sql, @"Service\.WebSocketServer', \d+, '[^']*', '\{""Port"":(\d+)").Groups[1].Value);
                Assert.True((bool)program.Rpc("WriteReg", "SlaveDevice", "4X1", new[] { 42 })["Data"]);

                using (var comm = new RpcComm("127.0.0.1", wsPort))
                {
                    var remote = new RpcRemoteDevice<ModbusTcp>(comm, "SlaveDevice");
                    remote.BeginListen("4X0~4X9", 200);
                    Assert.True(Wait.For(() => remote.ListenReg["4X1"].Value == 42), "remote register not mirrored");
                    Assert.Equal(ConnectStates.Connected, remote.ConnectState);

                    Assert.True(remote.WriteReg("4X2", 7, 8));
                    Assert.True(remote.WriteMulReg(new Dictionary<string, string> { ["4X4"] = "5" }));
                    Assert.True(remote.SetBit("4X5"));
                    var read = remote.ReadNReg("4X2", 4);
                    Assert.Equal(new int?[] { 7, 8, 5, 1 }, new[] { read["4X2"].Value, read["4X3"].Value, read["4X4"].Value, read["4X5"].Value });
                    Assert.True(Wait.For(() => remote.ListenReg["4X5"].Value == 1));
                    remote.Dispose();
                }
            }
        }

        [Fact]
        public void RpcCallToAPeerThatNeverRepliesReturnsNullAfterTheTimeoutAndReconnects()
        {
            // The peer completes the WebSocket handshake, then never answers.
            var port = CoreTestApp.FreePort();
            var peers = new List<Fleck.IWebSocketConnection>();
            using (var peer = new Fleck.WebSocketServer("ws://127.0.0.1:" + port))
            {
                peer.Start(socket => { lock (peers) peers.Add(socket); });
                var comm = new RpcComm("127.0.0.1", port);
                try
                {
                    Assert.True(Wait.For(() => comm.ConnectState == ConnectStates.Connected), "handshake not completed");
                    var call = Task.Run(() => comm.RpcCall<object>("GetDeviceInfo", new object[] { "X" }, 1000));
                    Assert.True(call.Wait(5000), "RpcCall still waiting on a silent peer");
                    Assert.Null(call.Result);

                    // The next call finds the timed-out socket aborted and starts a new connection.
                    Assert.Null(comm.RpcCall<object>("GetDeviceInfo", new object[] { "X" }, 1000));
                    Assert.True(Wait.For(() => comm.ConnectState == ConnectStates.Connected && peers.Count == 2), "no reconnect after the timeout");
                }
                finally
                {
                    lock (peers) peers.ForEach(c => c.Close());
                    comm.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// The machine service started in-process by ServiceHost from its Sys_Service row (with the Modbus slave it reads
    /// through): a remote device over the in-memory channel, hot reload of an edited DeviceCfg.json, the running
    /// configuration saved and compared.
    /// </summary>
    [Collection("Core")]
    public class MachineConfigTests
    {
        private static JObject Device(string uid, string id, int slavePort = 0)
        {
            var device = new JObject
            {
                ["UID"] = uid,
                ["DeviceID"] = id,
                ["DeviceType"] = "SCADA_DAQ.Plugin.Machine.Device.BaseIODevice",
                ["Protocol"] = "SCADA.Drive.Modbus.ModbusTcp",
                ["Simulated"] = slavePort == 0,
                ["CommWay"] = slavePort == 0 ? "SCADA.Comm.VirtualComm" : "SCADA.Comm.TcpComm",
                ["DeviceAddress"] = "1",
                ["PollRate"] = 200,
                ["ListenReg"] = "4X0~4X9",
            };
            device["ComInfo"] = new JObject { ["CommType"] = device["CommWay"], ["IPAddress"] = "127.0.0.1", ["Port"] = slavePort };
            return device;
        }

        private static JObject Reader(string commWay)
        {
            return new JObject
            {
                ["UID"] = "reader-1",
                ["DeviceID"] = "Reader",
                ["DeviceType"] = typeof(SampleBarcodeReader).FullName,
                ["Protocol"] = "SCADA.BarcodeReader.SyncBarcodeReader",
                ["CommWay"] = commWay,
                ["ComInfo"] = new JObject { ["CommType"] = commWay, ["IPAddress"] = "127.0.0.1", ["Port"] = 9 },
            };
        }

        [Fact]
        public void MemoryChannelHotReloadAndSavedConfig()
        {
            using (var app = new CoreTestApp())
            {
                int slavePort = CoreTestApp.FreePort();
                var local = (BaseDB)app.RuntimeInfo.LocalAppDB;
                local.SO.ExecuteNonQuery("DELETE FROM Sys_Service WHERE ServiceType_Str NOT IN ('SCADA_DAQ.Plugin.Machine.MachineServer','SCADA_DAQ.Plugin.Machine.ModbusSlave.SlaveServer')");
                local.SO.ExecuteNonQuery($"UPDATE Sys_Service SET ServiceConfig_Str = REPLACE(ServiceConfig_Str, '\"Port\":5502,', '\"Port\":{slavePort},')");
                app.RuntimeInfo.AlarmDB = app.RuntimeInfo.GlobalDB;
                var cfgFile = Path.Combine(app.Folder, "DeviceCfg.json");
                var ghost = Device("ghost", "Ghost");
                ghost["DeviceType"] = "No.Such.Machine";
                var cfg = new JObject
                {
                    ["Devices"] = new JArray(Device("sim", "SimDevice"), Device("slave", "SlaveDevice", slavePort), ghost, Device("moved", "Moved")),
                    ["BarcodeReaders"] = new JArray(),
                };
                File.WriteAllText(cfgFile, cfg.ToString());
                app.SystemConfig.DeviceCfgFile = cfgFile;
                app.ServiceHost = ServiceHost.Instance;
                Assert.True(ServiceHost.Instance.Start(app), "start");
                try
                {
                    var server = MachineServer.GetInstance();
                    var slave = server.GetMachine("SlaveDevice");
                    Assert.True(Wait.For(() => slave.ConnectState == ConnectStates.Connected), "slave device not connected");

                    // the in-memory channel: a remote device mirrors and writes the machine's registers in this process
                    var remote = new RpcRemoteDevice<ModbusTcp>(new MemoryComm("127.0.0.1", 0), "SlaveDevice");
                    remote.BeginListen("4X0~4X9", 200);
                    Assert.True(remote.WriteReg("4X2", 7, 8));
                    Assert.True(Wait.For(() => slave.GetListenReg("4X3").Value == 8), "all written values reach the device");
                    Assert.True(Wait.For(() => remote.ListenReg["4X3"].Value == 8), "remote register not mirrored");
                    Assert.True(remote.WriteMulReg(new Dictionary<string, string> { ["4X4"] = "5" }));
                    var read = remote.ReadNReg("4X2", 3);
                    Assert.Equal(new int?[] { 7, 8, 5 }, new[] { read["4X2"].Value, read["4X3"].Value, read["4X4"].Value });
                    remote.Dispose();

                    // hot reload: a device removed, one added, one modified, one moved to another link, an unknown
                    // type, a modified device with no machine, a barcode reader added
                    var simMachine = server.GetMachine("SimDevice");
                    var movedMachine = server.GetMachine("Moved");
                    var moved = Device("moved", "Moved");
                    moved["CommWay"] = moved["ComInfo"]["CommType"] = "SCADA.Comm.UdpComm";
                    var sim2 = Device("sim2", "SimDevice2");
                    var unknown = Device("unknown", "Unknown");
                    unknown["DeviceType"] = "No.Such.Machine";
                    ghost["PollRate"] = 300;
                    var sim = Device("sim", "SimDevice");
                    sim["PollRate"] = 300;
                    cfg["Devices"] = new JArray(sim, sim2, ghost, unknown, moved);
                    cfg["BarcodeReaders"] = new JArray(Reader("SCADA.Comm.VirtualComm"));
                    File.WriteAllText(cfgFile, cfg.ToString());
                    server.HotReload();

                    Assert.Null(server.GetMachine("SlaveDevice"));
                    Assert.Null(server.GetMachine("Unknown"));
                    Assert.Same(simMachine, server.GetMachine("SimDevice"));
                    Assert.Equal(300, simMachine.BaseDevice.PollRate);
                    Assert.True(movedMachine.IsDisposed);
                    Assert.IsType<UdpComm>(server.GetMachine("Moved").BaseDevice.Comm);
                    Assert.NotNull(server.GetMachine("SimDevice2").BaseDevice);
                    Assert.True((bool)CoreTestApp.Call("WriteSignalReg", "SimDevice2", "4X1", "9").Data);
                    Assert.Equal("9", (string)JToken.FromObject(CoreTestApp.Call("GetListenReg", "SimDevice2").Data)["4X1"]["Reading"]);
                    Assert.False(CoreTestApp.Call("GetListenReg", "SlaveDevice").IsSucceed);
                    var reader = server.GetMachine("Reader");
                    Assert.IsType<VirtualComm>(reader.BaseDevice.Comm);

                    // a barcode reader on another link is built again on it
                    cfg["BarcodeReaders"] = new JArray(Reader("SCADA.Comm.UdpComm"));
                    File.WriteAllText(cfgFile, cfg.ToString());
                    server.HotReload();
                    Assert.True(reader.IsDisposed);
                    Assert.IsType<UdpComm>(server.GetMachine("Reader").BaseDevice.Comm);

                    // the running configuration saved and loaded again compares equal
                    var saved = Path.Combine(app.Folder, "saved.json");
                    Assert.True(server.SaveConfig(saved, out var msg), msg);
                    var loaded = new DeviceCfg();
                    loaded.Load(saved);
                    Assert.Equal(new[] { "SimDevice", "SimDevice2", "Ghost", "Unknown", "Moved" }, loaded.Devices.Select(t => t.DeviceID));
                    var diff = server.GetRunConfig().Compare(loaded);
                    Assert.Equal("设备,新增:0,删除:0,修改:5;扫码枪,新增:0,删除:0,修改:0;", diff.ToString());
                }
                finally
                {
                    ServiceHost.Instance.Stop();
                }
            }
        }
    }
}
