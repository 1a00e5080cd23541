using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using SCADA;
using SCADA.BarcodeReader;
using SCADA.Comm;
using SCADA.CommonLib;
using SCADA.Drive.Delta;
using SCADA.Drive.Remote;
using SCADA.Expression;
using SCADA.LogAnalysis;
using Xunit;

namespace SCADA_DAQ.Tests.Drivers
{
    /// <summary>
    /// Barcode reader, register expressions, log-file watchers and the remote device mirror.
    /// </summary>
    [Collection("Drivers")]
    public class ServiceDriverTests
    {
        [Fact]
        public void SyncBarcodeReader_SendsTheTriggerAndReturnsTheCode()
        {
            using (var peer = new LoopbackPeer(buf =>
            {
                int i = buf.IndexOf((byte)'\r');
                if (i < 0) return null;
                var cmd = Encoding.ASCII.GetString(buf.Take(i).ToArray());
                buf.RemoveRange(0, i + 1);
                return Encoding.ASCII.GetBytes(cmd == "LON" ? "SN20240101-0042\r" : "");
            }))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var reader = new SyncBarcodeReader(comm, "0");
                var end = new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { 0x0D } };
                Assert.Equal("SN20240101-0042\r", reader.ReadBarcode(Encoding.ASCII.GetBytes("LON\r").ToList(), end));
                // No answer gives null.
                comm.RespondTimeOut = 300;
                Assert.Null(reader.ReadBarcode(Encoding.ASCII.GetBytes("XX\r").ToList(), end));
            }
        }

        [Fact]
        public void RegExpression_ComputesFromDeviceRegistersAndWritesBack()
        {
            var regs = new Dictionary<int, int> { [100] = 1200, [101] = 0xFFFB };
            var m = typeof(PlcProtocolTests).GetMethod("ModbusSlave", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            using (var peer = new LoopbackPeer(buf => (byte[])m.Invoke(null, new object[] { buf, regs, new Dictionary<int, int>() })))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var plc = new AS200(comm, 1);
                plc.BeginListen("D100;D101;D102", 100);
                Assert.True(LoopbackPeer.WaitFor(() => plc["D100"].Value == 1200 && plc["D101"].Value == 0xFFFB));

                var expression = RegExpression.CreateExpression("{D100} / 2 + { D101.Short }");
                Assert.Equal("p1 / 2 + p2", expression.ExpressionBody);
                Assert.Equal("Short", expression.RegVariables["p2"].Property);
                expression.ExcuteExpression(plc, "D102");
                Assert.True(LoopbackPeer.WaitFor(() => regs.TryGetValue(102, out var v) && v == 595));
                plc.Dispose();
            }
        }

        [Fact]
        public void FileCreateWatcher_ReportsNewLogsForTheResolvers()
        {
            var dir = Path.Combine(Path.GetTempPath(), "scada-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var captured = new List<string>();
                using (var watcher = new FileCreateWatcher(dir, "*.log"))
                {
                    watcher.LogCaptrued += (s, e) => { lock (captured) captured.Add(e.FullPath); };
                    var file = Path.Combine(dir, "T001.log");
                    File.WriteAllLines(file, new[] { "start 10:00", "SN:AB123456 result OK", "Voltage=-12.5V" });
                    File.WriteAllText(Path.Combine(dir, "ignored.txt"), "x");
                    Assert.True(LoopbackPeer.WaitFor(() => { lock (captured) return captured.Count > 0; }));
                    lock (captured) Assert.Equal(new[] { file }, captured.Distinct().ToArray());

                    var body = File.ReadAllLines(captured[0]);
                    var sn = new FixedHeaderResolver<string>("SN", "SN:", 8) { Body = body };
                    var voltage = new FixedHeaderResolver<double>("V", "Voltage=", 0, ResolverDataType.Numerical) { Body = body };
                    var name = new FixedHeaderResolver<string>("Name", "T", 3, ResolverDataType.Number, true) { Body = new[] { Path.GetFileName(file) }, ResolverType = ResolverType.FileName };
                    Assert.Equal("AB123456", sn.ResolveFirst());
                    Assert.Equal(-12.5, voltage.ResolveFirst());
                    Assert.Equal("T001", name.ResolveFirst());
                    // a fixed location with the default line reads the column of every line
                    var location = new FixedLocationReslover<string>("Start", 5) { Body = body };
                    Assert.Equal(new[] { "start", "SN:AB", "Volta" }, location.Resolve().ToArray());
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The far end of an RPC link in this process: answers the calls of RpcRemoteDevice from a
        /// local device, with the values passed through JSON as over the wire.
        /// </summary>
        class InProcessRpcComm : BaseRpcComm
        {
            readonly BaseDevice _device;

            public InProcessRpcComm(BaseDevice device)
            {
                _device = device;
                ConnectState = ConnectStates.Connected;
            }

            public override T RpcCall<T>(string methodName, object[] paras = null, int timeout = 3000)
            {
                object result;
                switch (methodName)
                {
                    case "GetDeviceInfo":
                        result = new { Device = paras[0], _device.ConnectState, CommInfo = "in-process", _device.LastValueChangeTime };
                        break;
                    case "GetNewListenRegValue":
                        var since = (DateTime)paras[1];
                        result = _device.ListenReg.Where(t => t.Value.LastValueChangeTime > since).ToDictionary(t => t.Key, t => new RegInfoDto(t.Value));
                        break;
                    case "WriteReg":
                        result = _device.WriteReg((string)paras[1], (int[])paras[2]);
                        break;
                    default:
                        throw new NotSupportedException(methodName);
                }
                return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(result));
            }

            public override void Pause() { }

            public override void Resume() { }

            public override bool RouteOK() => true;

            public override bool SendBytes(IEnumerable<byte> bytes) => false;
        }

        [Fact]
        public void RpcRemoteDevice_MirrorsTheRemoteDeviceAndWritesThroughIt()
        {
            var regs = new Dictionary<int, int> { [10] = 77 };
            var m = typeof(PlcProtocolTests).GetMethod("ModbusSlave", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            using (var peer = new LoopbackPeer(buf => (byte[])m.Invoke(null, new object[] { buf, regs, new Dictionary<int, int>() })))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var plc = new AS200(comm, 1);
                plc.BeginListen("D10;D11", 100);
                Assert.True(LoopbackPeer.WaitFor(() => plc.ConnectState == ConnectStates.Connected && plc["D10"].Value == 77));

                var remote = new RpcRemoteDevice<AS200>(new InProcessRpcComm(plc), "PLC1");
                remote.BeginListen("D10;D11", 100);
                Assert.True(LoopbackPeer.WaitFor(() => remote.ListenReg["D10"].Value == 77));
                Assert.Equal(ConnectStates.Connected, remote.ConnectState);

                Assert.True(remote.WriteReg("D11", 5));
                Assert.Equal(5, regs[11]);
                Assert.True(LoopbackPeer.WaitFor(() => remote.ListenReg["D11"].Value == 5));
                remote.Dispose();
                plc.Dispose();
            }
        }
    }
}
