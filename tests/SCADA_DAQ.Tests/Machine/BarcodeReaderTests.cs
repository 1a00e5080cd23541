using Newtonsoft.Json.Linq;
using SCADA_DAQ.Tests.Drivers;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// Barcode readers of DeviceCfg.json in the running program: a scan posted over RPC, and readers on TCP links that
    /// decode the bytes their peer sends; a linked reader writes the code into the simulated device's register.
    /// </summary>
    public class BarcodeReaderTests
    {
        static JObject Reader(string id, string type, JObject comInfo, string linkVariable) => new JObject
        {
            ["UID"] = Guid.NewGuid().ToString(), ["DeviceID"] = id, ["DeviceType"] = "SCADA_DAQ.Plugin.Machine.Device." + type,
            ["Protocol"] = "SCADA.BarcodeReader.SyncBarcodeReader", ["CommWay"] = (string)comInfo["CommType"], ["ComInfo"] = comInfo,
            ["BarcodeReadConfig"] = new JObject { ["StartChar"] = "STX" },
            ["LinkMachineId"] = linkVariable == null ? null : "SimDevice", ["LinkVariable"] = linkVariable,
        };

        static JObject Tcp(TcpListener peer) => new JObject { ["CommType"] = "SCADA.Comm.TcpComm", ["IPAddress"] = "127.0.0.1", ["Port"] = ((IPEndPoint)peer.LocalEndpoint).Port };

        static void Send(TcpListener peer, string text)
        {
            var accept = peer.AcceptTcpClientAsync();
            Assert.True(accept.Wait(TimeSpan.FromSeconds(20)), "the reader did not connect");
            var bytes = Encoding.ASCII.GetBytes(text);
            accept.Result.GetStream().Write(bytes, 0, bytes.Length);
        }

        [Fact]
        public void ScansReachTheLinkedRegisterAndReadersDecodeTheirBytes()
        {
            var scannerPeer = new TcpListener(IPAddress.Loopback, 0);
            var sixPeer = new TcpListener(IPAddress.Loopback, 0);
            scannerPeer.Start();
            sixPeer.Start();
            try
            {
                using (var program = new MachineProgram())
                {
                    var stringReg = new Func<string, JObject>(reg => new JObject { ["RegName"] = reg, ["ViewType"] = "String", ["StringLength"] = 20 });
                    var cfg = new JObject
                    {
                        ["Devices"] = new JArray(new JObject
                        {
                            ["UID"] = Guid.NewGuid().ToString(), ["DeviceID"] = "SimDevice", ["DeviceType"] = "SCADA_DAQ.Plugin.Machine.Device.BaseIODevice",
                            ["Protocol"] = "SCADA.Drive.Modbus.ModbusTcp", ["Simulated"] = true, ["CommWay"] = "SCADA.Comm.VirtualComm",
                            ["ComInfo"] = new JObject { ["CommType"] = "SCADA.Comm.VirtualComm" }, ["ListenReg"] = "4X0~4X9", ["AnnotationGroup"] = 1,
                        }),
                        ["AnnotationGroups"] = new JArray(new JObject
                        {
                            ["ID"] = 1, ["GroupName"] = "条码", ["TargetDeviceID"] = "SimDevice", ["RegAnnotations"] = new JArray(stringReg("4X0"), stringReg("4X5")),
                        }),
                        ["BarcodeReaders"] = new JArray(
                            Reader("Scanner", "SampleBarcodeReader", new JObject { ["CommType"] = "SCADA.Comm.VirtualComm" }, "4X0"),
                            Reader("TcpScanner", "SampleBarcodeReader", Tcp(scannerPeer), "4X5"),
                            Reader("Six", "SixPannelBarcodeReader", Tcp(sixPeer), null)),
                    };
                    File.WriteAllText(Path.Combine(program.Dir, "DeviceCfg.json"), cfg.ToString());
                    program.Start();

                    // a scan posted over RPC, as a remote scanner does
                    var scan = new JObject { ["DeviceId"] = "Scanner", ["Barcode"] = "SN-0001", ["DateTime"] = DateTime.Now, ["User"] = "op" };
                    Assert.True((bool)program.Rpc("BarcodeScanned", scan)["Data"]);
                    Assert.Equal("SN-0001", (string)program.Rpc("GetListenReg", "SimDevice")["Data"]["4X0"]["Reading"]);
                    // a scan for a device that is no reader is still kept, newest first
                    Assert.True((bool)program.Rpc("BarcodeScanned", new JObject { ["DeviceId"] = "Nobody", ["Barcode"] = "X-2" })["Data"]);
                    var scans = (JArray)program.Rpc("BarcodeScannedQuery", 10, 0, "")["Data"];
                    Assert.Equal(new[] { "X-2", "SN-0001" }, scans.Select(t => (string)t["Barcode"]));

                    // STX CODE CR LF from a reader's TCP peer
                    Send(scannerPeer, "\u0002CODE-42\r\n");
                    Assert.True(LoopbackPeer.WaitFor(() => (string)program.Rpc("GetListenReg", "SimDevice")["Data"]["4X5"]["Reading"] == "CODE-42", 10000),
                        program.Rpc("GetListenReg", "SimDevice")["Data"].ToString());

                    // the six-sided reader publishes the payload after its 5-character head
                    Send(sixPeer, "CAM1:SN-778899,OK\r\n");
                    Assert.True(LoopbackPeer.WaitFor(() => program.Output.Contains("【Six】条码:SN-778899"), 10000), program.Output);
                    Assert.DoesNotContain("条码:CAM1", program.Output);
                }
            }
            finally
            {
                scannerPeer.Stop();
                sixPeer.Stop();
            }
        }
    }
}
