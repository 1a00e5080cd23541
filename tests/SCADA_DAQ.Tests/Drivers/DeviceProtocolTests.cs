using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SCADA.Comm;
using SCADA.CommonLib;
using SCADA.Drive.UPTON.K80;
using SCADA.Drive.VelvoRa;
using SCADA.Drive.XinYang;
using SCADA.Robot;
using Xunit;

namespace SCADA_DAQ.Tests.Drivers
{
    /// <summary>
    /// Robot, servo drive and testers against scripted peers on 127.0.0.1; serial devices
    /// run over a TCP loopback link.
    /// </summary>
    [Collection("Drivers")]
    public class DeviceProtocolTests
    {
        static LoopbackPeer LinePeer(char end, Func<string, string> answer) => new LoopbackPeer(buf =>
        {
            int i = buf.IndexOf((byte)end);
            if (i < 0) return null;
            var line = Encoding.ASCII.GetString(buf.Take(i).ToArray());
            buf.RemoveRange(0, i + 1);
            return Encoding.ASCII.GetBytes(answer(line) ?? string.Empty);
        });

        [Fact]
        public void Rokae_ReadsJointTorquesAndAngles()
        {
            using (var peer = LinePeer('\r', cmd => cmd == "jnt_trq" ? "1.5,-2,3,4,5,6.25\r" : cmd == "jnt_pos" ? "10,20,30,40,50,-60.5\r" : null))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var robot = new Rokae(comm, 0);
                robot.BeginListen(new List<string>(), 100);
                Assert.True(LoopbackPeer.WaitFor(() => robot.ListenReg["J6Angle"].Double == -60.5));
                Assert.Equal(1.5, robot.ListenReg["J1Torque"].Double);
                Assert.Equal(6.25, robot.ListenReg["J6Torque"].Double);
                Assert.Equal(ConnectStates.Connected, robot.ConnectState);
                robot.Dispose();
            }
        }

        [Fact]
        public void VelvoRaCNCDevice_ReadsSignalsAndParameters()
        {
            var requests = new List<string>();
            using (var peer = new LoopbackPeer(buf =>
            {
                var text = Encoding.ASCII.GetString(buf.ToArray());
                int end = text.IndexOf("%%", 2);
                if (!text.StartsWith("%%") || end < 0) return null;
                buf.RemoveRange(0, end + 2);
                var req = text.Substring(2, end - 2);
                requests.Add(req);
                // X3 is on; parameter 1 (address 7E0002) is 1,500; the model is 2.
                var value = req == "50,3" ? "true" : req == "50,4" ? "false" : req == "3,7E0002" ? "1,500" : req == "1,1" ? "2" : "";
                // The reply ends with "%%"; the drive strips it and the two leading characters.
                return Encoding.ASCII.GetBytes("##" + value + "%%");
            }))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var drive = new CNCDevice(comm, "1");
                Assert.Equal(1, drive.ReadNReg("X3")["X3"].Value);
                Assert.Equal(0, drive.ReadNReg("X4")["X4"].Value);
                Assert.Equal("1500", drive.ReadNReg("PARAM1")["PARAM1"].StringValue);
                Assert.Equal("2", drive.ReadNReg("MODEL")["MODEL"].StringValue);
                Assert.False(drive.WriteReg("Y1", 1));
            }
        }

        [Fact]
        public void CXT2518_4_ReadsTheFourChannelResistances()
        {
            using (var peer = LinePeer('\n', cmd => cmd == "FETC?" ? "1.234E-3,2.5,+3.000E+01,0.47\r\n" : null))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var meter = new CXT2518_4(comm, 1);
                meter.BeginListen(new List<string>(), 100);
                Assert.True(LoopbackPeer.WaitFor(() => meter.ListenReg["R4"].Double == 0.47));
                Assert.Equal(0.001234, meter.ListenReg["R1"].Double, 9);
                Assert.Equal(30.0, meter.ListenReg["R3"].Double);
                meter.Dispose();
            }
        }

        [Fact]
        public void LT_Link_K80_ReportsProcessDataAndTheTestResult()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var comm = new TcpComm(new NetConfig { RemoteIPAddress = "127.0.0.1", RemotePort = ((IPEndPoint)listener.LocalEndpoint).Port }) { RespondTimeOut = 3000 })
                using (var tester = listener.AcceptTcpClient())
                {
                    Assert.True(LoopbackPeer.WaitFor(() => comm.ConnectState == ConnectStates.Connected));
                    var k80 = new LT_Link_K80(comm, 1);
                    var processed = new List<LT_Link_K80ProcessData>();
                    LT_LinkTestCompletedEventArgs<LT_Link_K80TestResult, LT_Link_K80ProcessData> completed = null;
                    k80.ProcessDataReceived += (s, e) => processed.Add(e.ProcessData);
                    k80.TestCompleted += (s, e) => completed = e;

                    Assert.True(k80.Start());
                    Assert.Equal(1, k80.ListenReg[BaseLT_Link.Tag_RUNNING].Value);
                    var lines = Encoding.ASCII.GetBytes("P: 100.5 kPa Charge 3.0 1.0\r\nTestResult 1 2024-01-02 10:20:30 PASS DPD 100.2 kPa 0.35 Pa/s\r\n");
                    tester.GetStream().Write(lines, 0, lines.Length);

                    Assert.True(LoopbackPeer.WaitFor(() => completed != null));
                    Assert.Equal(LT_LinkResultType.PASS, completed.Result.ResultType);
                    Assert.Equal(0.35m, completed.Result.Value);
                    Assert.Single(processed);
                    Assert.Equal(LT_LinkSensorType.P, processed[0].SensorType);
                    Assert.Equal(100.5m, processed[0].Press);
                    Assert.Equal(0.35f, k80.ListenReg["Leak"].Float);
                    Assert.Equal("Pa/s", k80.ListenReg["Leak"].Comment.Unit);
                    Assert.Equal(0, k80.ListenReg[BaseLT_Link.Tag_RUNNING].Value);
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
