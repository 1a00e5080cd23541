using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SCADA;
using SCADA.Comm;
using SCADA.CommonLib;
using SCADA.Instrument;
using SCADA.Instrument.AWA;
using SCADA.Instrument.ShinKO;
using SCADA.Instrument.Toledo;
using SCADA.Instrument.WenLingSanJia;
using SCADA.Instrument.YuHeng;
using Xunit;

namespace SCADA_DAQ.Tests.Drivers
{
    /// <summary>
    /// Instruments and scales decode readings from their peer's bytes (serial instruments
    /// over a TCP loopback link).
    /// </summary>
    [Collection("Drivers")]
    public class InstrumentTests
    {
        /// <summary>
        /// A scale in continuous output: the device is built on the link, then the scale writes.
        /// </summary>
        static void Push(Func<IComm, BaseDevice> create, byte[] output, Func<BaseDevice, bool> decoded)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var comm = new TcpComm(new NetConfig { RemoteIPAddress = "127.0.0.1", RemotePort = ((IPEndPoint)listener.LocalEndpoint).Port }))
                using (var scale = listener.AcceptTcpClient())
                {
                    Assert.True(LoopbackPeer.WaitFor(() => comm.ConnectState == ConnectStates.Connected));
                    var device = create(comm);
                    scale.GetStream().Write(output, 0, output.Length);
                    Assert.True(LoopbackPeer.WaitFor(() => decoded(device)), device.GetType().Name);
                    device.Dispose();
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ScalesAndMeters_DecodeTheirContinuousOutput()
        {
            Push(c => new Weighter(c, 1), Encoding.ASCII.GetBytes("+10.5 g\r\n"),
                d => d["Weight"].Float == 10.5f && d["Unit"].StringValue == "g");
            Push(c => new ShinKoScale(c, 1), Encoding.ASCII.GetBytes("+0012.35KGST\r\n"),
                d => d["Data"].Float == 12.35f && d["Unit"].StringValue == "KG" && d["State"].StringValue == "ST");
            Push(c => new YuHengDevice(c, 1), Encoding.ASCII.GetBytes("ST,GS,+  12.345kg\r\n"),
                d => d["Weight"].Float == 12.345f && d["Unit"].StringValue == "kg" && d["State"].Value == 1 && d["Model"].Value == 1);
            // A short line and an overload reading are skipped; the next reading still decodes.
            Push(c => new YuHengDevice(c, 1), Encoding.ASCII.GetBytes("ST\r\nST,GS,OL\r\nST,GS,+  12.345kg\r\n"),
                d => d["Weight"].Float == 12.345f);
            // Toledo standard mode: STX, status A (3 decimals), B (net, kg), C, weight, tare, CR.
            Push(c => new ToLedoDevice(c, 1), new byte[] { 0x02, 0x23, 0x31, 0x20 }.Concat(Encoding.ASCII.GetBytes("001234000050\r")).ToArray(),
                d => d["Weight"].Float == 123.4f && d["TareWeight"].Float == 5f && d["Unit"].StringValue == "kg" && d["Model"].Value == 1);
            // Status B bit 1 is the sign: the same frame with 0x33 weighs -123.4.
            Push(c => new ToLedoDevice(c, 1), new byte[] { 0x02, 0x23, 0x33, 0x20 }.Concat(Encoding.ASCII.GetBytes("001234000050\r")).ToArray(),
                d => d["Weight"].Float == -123.4f);
            // ZheZhou electrical parameters: 220.00 V, 1.500 A, 1450 rpm, 330.00 W, frame ends with 0x12.
            Push(c => new SCADA.Instrument.ZheZhou.GiJCY(c, 1), new byte[] { 0xAA, 0x55, 0xF0, 0x05, 0xDC, 0x00, 0x00, 0x05, 0xAA, 0x00, 0x00, 0x80, 0xE8, 0x12 },
                d => d["Power"].Float == 330f && d["Voltage"].Float == 220f && d["Apms"].Float == 1.5f && d["Rpm"].Value == 1450);
            // A 0x12 inside the values (4660 rpm) does not end the frame.
            Push(c => new SCADA.Instrument.ZheZhou.GiJCY(c, 1), new byte[] { 0xAA, 0x55, 0xF0, 0x05, 0xDC, 0x00, 0x00, 0x12, 0x34, 0x00, 0x00, 0x80, 0xE8, 0x12 },
                d => d["Power"].Float == 330f && d["Rpm"].Value == 4660);
        }

        [Fact]
        public void AWA5561_ReadsTheSoundLevel()
        {
            using (var peer = new LoopbackPeer(buf =>
            {
                if (buf.Count < 4) return null;
                var cmd = Encoding.ASCII.GetString(buf.Take(4).ToArray());
                buf.RemoveRange(0, 4);
                return Encoding.ASCII.GetBytes(cmd == "AWA0" ? "AWA0,065.3dBA,\x03" : "");
            }))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var meter = new AWA5561(comm, 0);
                meter.BeginListen(new List<string>(), 100);
                Assert.True(LoopbackPeer.WaitFor(() => meter["Decibel"].Float == 65.3f));
                Assert.Equal(1, meter["ConnectState"].Value);
                meter.Dispose();
            }
        }

        /// <summary>
        /// A polled instrument's peer: answers each request of requestLength bytes in two pieces
        /// 50 ms apart, as a slow serial line delivers a reply. The request stays in the buffer until
        /// the second piece so that the peer asks for it.
        /// </summary>
        static Func<List<byte>, byte[]> InTwoPieces(int requestLength, Func<List<byte>, byte[]> answer)
        {
            byte[] rest = null;
            return buf =>
            {
                if (buf.Count < requestLength) return null;
                if (rest == null)
                {
                    var reply = answer(buf.Take(requestLength).ToList());
                    rest = reply.Skip(10).ToArray();
                    return reply.Take(10).ToArray();
                }
                Thread.Sleep(50);
                buf.RemoveRange(0, requestLength);
                var tail = rest;
                rest = null;
                return tail;
            };
        }

        [Fact]
        public void PM9805_ReadsThePowerResult()
        {
            // Request: function, address, 0x10, sum; reply: 24 bytes, five floats from byte 3.
            using (var peer = new LoopbackPeer(InTwoPieces(4, req =>
            {
                Assert.Equal(req.Take(3).Sum(b => b) & 0xFF, req[3]);
                var reply = new List<byte> { req[1], req[0], 0x14 };
                foreach (var v in new[] { 220.5f, 1.25f, 275.6f, 50f, 0.99f })
                    reply.AddRange(BitConverter.GetBytes(v));
                reply.Add((byte)(reply.Sum(b => b) & 0xFF));
                return reply.ToArray();
            })))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var meter = new SCADA.Instrument.NaPui.PM9805(comm, 3);
                var result = (SCADA.Instrument.InstrumentType.Power.PoweMeterReuslt)meter.ReadResult();
                Assert.Equal(220.5, result.Voltage);
                Assert.Equal(1.25, result.Current);
                Assert.Equal(275.6f, (float)result.Power);
                Assert.Equal(50.0, result.Frequency);
                Assert.Equal(0.99f, (float)result.PoweFactor);
                meter.Dispose();
            }
        }

        [Fact]
        public void PRO_ReadsForceAndStroke()
        {
            // "01REFD" CR LF is answered with force (bytes 0-7) and stroke (bytes 10-17), CR LF.
            using (var peer = new LoopbackPeer(InTwoPieces(8, req =>
            {
                Assert.Equal("01REFD\r\n", Encoding.ASCII.GetString(req.ToArray()));
                return Encoding.ASCII.GetBytes("0125.500gf0003.250mm\r\n");
            })))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var tester = new SCADA.Instrument.JISC.PRO(comm, 2);
                tester.BeginListen(new List<string>(), 100);
                Assert.True(LoopbackPeer.WaitFor(() => tester["弹力"].Float == 125.5f));
                Assert.Equal(3.25f, tester["行程"].Float);
                tester.Dispose();
            }
        }

        [Fact]
        public void FlowAndRpmMetter_DecodesTheBcdFrame()
        {
            // 50.00 Hz, 1450.0 rpm, rotor 48.5 Hz (1 decimal), slip 3.3 %, flow 12.34 (2 decimals),
            // flow frequency 100 Hz (0 decimals); the last byte is the sum of the others.
            var frame = new List<byte> { 0xAA, 0x50, 0x00, 0x01, 0x45, 0x00, 0x00, 0x04, 0x85, 0x01, 0x00, 0x33, 0x00, 0x12, 0x34, 0x02, 0x00, 0x01, 0x00, 0x00, 0, 0, 0, 0 };
            frame.Add((byte)frame.Sum(b => b));
            using (var peer = new LoopbackPeer(buf =>
            {
                if (buf[0] != 0x55) { buf.Clear(); return new byte[0]; }
                buf.RemoveAt(0);
                return frame.ToArray();
            }))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var meter = new FlowAndRpmMetter(comm, 1);
                meter.BeginListen(new List<string>(), 100);
                Assert.True(LoopbackPeer.WaitFor(() => meter["Flow"].Double == 12.34));
                Assert.Equal(50.0, meter["Frequency"].Double);
                Assert.Equal(1450.0, meter["Rpm"].Double);
                Assert.Equal(48.5, meter["RotorFrequency"].Double);
                Assert.Equal(3.3, meter["SlipRatio"].Double);
                Assert.Equal(100.0, meter["FlowFrequency"].Double);
                meter.Dispose();
            }
        }
    
        [Fact]
        public void AC1540_FollowsTheTestStateAndReadsTheGroundResult()
        {
            int polls = 0;
            using (var peer = new LoopbackPeer(buf =>
            {
                int end = -1;
                for (int i = 0; i + 1 < buf.Count; i++) if (buf[i] == 0x0D && buf[i + 1] == 0x0A) { end = i + 2; break; }
                if (end < 0) return null;
                var req = buf.Take(end).ToList();
                buf.RemoveRange(0, end);
                Assert.Equal(req.Take(5).Sum(b => b) & 0xFF, req[5]);
                List<byte> reply;
                if (req[4] == 0x12)
                {
                    // Testing for the first polls, then passed (2).
                    reply = new List<byte> { 0x5A, 0xA5, 0x09, req[3], 0x12, (byte)(++polls < 3 ? 1 : 2) };
                }
                else
                {
                    // Results: record 0 is the ground test (func 1): 25.000 A, 85.6 mΩ, result 1.
                    reply = new List<byte> { 0x5A, 0xA5, 0x00, req[3], 0x03, 0x00 };
                    var records = new byte[16 * 8];
                    records[0] = 0x01; records[1] = 0x01;
                    records[2] = 0x61; records[3] = 0xA8;
                    records[4] = 0x03; records[5] = 0x58;
                    records[6] = 0x01;
                    reply.AddRange(records);
                    reply[2] = (byte)(reply.Count + 3);
                }
                reply.Add((byte)(reply.Sum(b => b) & 0xFF));
                reply.AddRange(new byte[] { 0x0D, 0x0A });
                return reply.ToArray();
            }))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var tester = new SCADA.Instrument.HaoCe.AC1540(comm, 1);
                tester.BeginListen(new List<string>(), 100);
                Assert.True(LoopbackPeer.WaitFor(() => tester.ListenReg["CurrrentState"].Value == 1));
                Assert.Equal(1, tester.ListenReg["Testing"].Value);
                Assert.True(LoopbackPeer.WaitFor(() => tester.ListenReg["NGR"].Double == 85.6));
                Assert.Equal(2, tester.ListenReg["CurrrentState"].Value);
                Assert.Equal(0, tester.ListenReg["Testing"].Value);
                Assert.Equal(25.0, tester.ListenReg["EC"].Double);
                tester.Dispose();
            }
        }
    
        [Fact]
        public void AN96616FM_DecodesTheResultGroupsWhenATestFinishes()
        {
            // 193 characters: "{001" + 1, seven 23-character groups (type, five 4-digit values, two flags),
            // filler, the state digit 4 characters from the end, "}".
            string Reply(int state)
            {
                var groups = "1" + "2500" + "0856" + "0000" + "0000" + "0000" + "01"
                           + "5" + "2200" + "1500" + "3300" + "0990" + "0000" + "01"
                           + string.Concat(Enumerable.Repeat("0" + "00000000000000000000" + "00", 5));
                return "{0011" + groups + new string('0', 23) + state + "00}";
            }
            int polls = 0;
            using (var peer = new LoopbackPeer(buf =>
            {
                int end = buf.IndexOf((byte)'}');
                if (end < 0) return null;
                Assert.Equal("{001000}", Encoding.ASCII.GetString(buf.Take(end + 1).ToArray()));
                buf.RemoveRange(0, end + 1);
                return Encoding.ASCII.GetBytes(Reply(++polls < 3 ? 3 : 4));
            }))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var tester = new SCADA.Instrument.Ainuo.AN96616FM(comm, 1);
                bool finished = false;
                tester.TestFinish += (s, e) => finished = true;
                tester.BeginListen(new List<string>(), 100);
                Assert.True(LoopbackPeer.WaitFor(() => finished));
                Assert.Equal("测试结束", tester.ListenReg["InstrumentStatus"].StringValue);
                Assert.Equal(25f, tester.ListenReg["GroundingAmps"].Float);
                Assert.Equal(85.6f, tester.ListenReg["GroundingResistance"].Float);
                Assert.Equal(1, tester.ListenReg["GroundingResult"].Value);
                Assert.Equal(220f, tester.ListenReg["Voltage"].Float);
                Assert.Equal(0.99f, tester.ListenReg["PowerFactor"].Float);
                tester.Dispose();
            }
        }
    
        [Fact]
        public void HZ8105_ReadsTheTestState()
        {
            using (var peer = new LoopbackPeer(buf =>
            {
                if (buf.Count < 9) return null;
                var req = buf.Take(9).ToList();
                buf.RemoveRange(0, 9);
                Assert.Equal(req.Take(8).Sum(b => b) & 0xFF, req[8]);
                // 11 bytes (length in byte 4), state 2 in byte 8, trailer 0x44, then the sum of the
                // bytes before the trailer.
                var reply = new List<byte> { 0x49, 0x31, req[2], req[3], 0x0A, 0x00, 0x14, 0x00, 0x02, 0x44 };
                reply.Add((byte)(reply.Take(9).Sum(b => b) & 0xFF));
                return reply.ToArray();
            }))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var tester = new SCADA.Instrument.HeZhong.HZ8105(comm, 1);
                tester.BeginListen(new List<string>(), 100);
                Assert.True(LoopbackPeer.WaitFor(() => tester.ListenReg.ContainsKey("CurrrentState") && tester.ListenReg["CurrrentState"].Value == 2));
                tester.Dispose();
            }
        }
    }
}
