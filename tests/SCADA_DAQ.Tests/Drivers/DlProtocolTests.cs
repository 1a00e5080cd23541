using System;
using System.Collections.Generic;
using System.Linq;
using SCADA.Drive.DL;
using Xunit;

namespace SCADA_DAQ.Tests.Drivers
{
    /// <summary>
    /// Power-grid protocols against scripted peers on 127.0.0.1; the serial meters run
    /// over a TCP loopback link.
    /// </summary>
    [Collection("Drivers")]
    public class DlProtocolTests
    {
        static byte Sum(IEnumerable<byte> bytes) => (byte)bytes.Aggregate(0, (a, b) => a + b);

        /// <summary>
        /// A DL/T645 meter: answers a read (control 0x11 for 2007, 0x01 for 1997) with the data
        /// identifier echoed and the BCD reading (+0x33). 2007 replies lead with the FE FE FE FE
        /// wake-up bytes; 1997 replies have them only when wake97 is set.
        /// </summary>
        static byte[] Meter645(List<byte> buf, Func<List<byte>, byte[]> readingFor, bool wake97 = false)
        {
            int idx = buf.IndexOf(0x68);
            if (idx < 0 || buf.Count < idx + 10 || buf.Count < idx + 12 + buf[idx + 9]) return null;
            var req = buf.Skip(idx).Take(12 + buf[idx + 9]).ToList();
            buf.RemoveRange(0, idx + req.Count);
            var di = req.Skip(10).Take(req[9]).ToList();
            var data = readingFor(di.Select(b => (byte)(b - 0x33)).ToList()).Select(b => (byte)(b + 0x33));
            var frame = req.Take(8).ToList();
            frame.Add((byte)(req[8] | 0x80));
            frame.Add((byte)(di.Count + data.Count()));
            frame.AddRange(di);
            frame.AddRange(data);
            frame.Add(Sum(frame));
            frame.Add(0x16);
            if (di.Count == 4 || wake97)
                frame.InsertRange(0, new byte[] { 0xFE, 0xFE, 0xFE, 0xFE });
            return frame.ToArray();
        }

        [Fact]
        public void DLT645_2007And1997_ReadMeterValues()
        {
            // 2007: A相电压 (DI 02 01 01 00, 2 bytes, 1 decimal) = 220.5 V; 1997: 当前有功总电能
            // (DI 90 10, 4 bytes, 2 decimals) = 12345.67 kWh. BCD is sent low byte first.
            using (var peer = new LoopbackPeer(buf => Meter645(buf, di =>
                di.Count == 4 ? new byte[] { 0x05, 0x22 } : new byte[] { 0x67, 0x45, 0x23, 0x01 })))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var meter = new DLT645(comm, "000000000012");
                meter.BeginListen("A相电压", 100);
                Assert.True(LoopbackPeer.WaitFor(() => meter.ListenReg["A相电压"].Double == 220.5));
                meter.Dispose();

                var meter97 = new DLT645_97(comm, "12");
                meter97.BeginListen("当前有功总电能", 100);
                Assert.True(LoopbackPeer.WaitFor(() => meter97.ListenReg["当前有功总电能"].Double == 12345.67));
                meter97.Dispose();
            }
            // A 1997 reply that leads with the wake-up bytes is read the same.
            using (var peer = new LoopbackPeer(buf => Meter645(buf, di => new byte[] { 0x67, 0x45, 0x23, 0x01 }, true)))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var meter97 = new DLT645_97(comm, "12");
                meter97.BeginListen("当前有功总电能", 100);
                Assert.True(LoopbackPeer.WaitFor(() => meter97.ListenReg["当前有功总电能"].Double == 12345.67));
                meter97.Dispose();
            }
        }
    
        [Fact]
        public void IEC104_StartsTheLinkAndTakesMeasurandsFromTheInterrogationReply()
        {
            var received = new List<byte[]>();
            using (var peer = new LoopbackPeer(buf =>
            {
                if (buf.Count < 2 || buf.Count < 2 + buf[1]) return null;
                var apdu = buf.Take(2 + buf[1]).ToArray();
                buf.RemoveRange(0, apdu.Length);
                lock (received) received.Add(apdu);
                if (apdu[2] == 0x07)
                    return new byte[] { 0x68, 0x04, 0x0B, 0x00, 0x00, 0x00 };   // STARTDT con
                // The interrogation and the keep-alive S frames are answered with the measurands.
                if ((apdu.Length > 6 && apdu[6] == 0x64) || apdu[2] == 0x01)
                {
                    // M_ME_NC_1 (13), two objects, cause 20 (interrogated): 16385 = 12.5, 16386 = -3.
                    var asdu = new List<byte> { 0x0D, 0x02, 0x14, 0x00, 0x01, 0x00 };
                    foreach (var (addr, val) in new[] { (16385, 12.5f), (16386, -3f) })
                    {
                        asdu.AddRange(BitConverter.GetBytes(addr).Take(3));
                        asdu.AddRange(BitConverter.GetBytes(val));
                        asdu.Add(0x00);
                    }
                    var frame = new List<byte> { 0x68, (byte)(asdu.Count + 4), 0x00, 0x00, 0x02, 0x00 };
                    frame.AddRange(asdu);
                    return frame.ToArray();
                }
                return new byte[0];
            }))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var rtu = new IEC_104(comm, "1");
                rtu.BeginListen("遥测16385;遥测16386", 200);
                Assert.True(LoopbackPeer.WaitFor(() => rtu.ListenReg["遥测16385"].Float == 12.5f && rtu.ListenReg["遥测16386"].Float == -3f));
                lock (received)
                {
                    Assert.Equal(0x07, received[0][2]);   // STARTDT act first, then C_IC_NA_1
                    Assert.Equal(0x64, received[1][6]);
                }
                rtu.Dispose();
            }
        }

        [Fact]
        public void IEC104Header_TakesTheFrameTypeFromTheFirstControlByte()
        {
            Assert.Equal(IEC104FrameType.UFrame, new IEC_104_Header(new List<byte> { 0x68, 0x04, 0x0B, 0x00, 0x00, 0x00 }).FrameType);
            Assert.Equal(IEC104FrameType.SFrame, new IEC_104_Header(new List<byte> { 0x68, 0x04, 0x01, 0x00, 0x02, 0x00 }).FrameType);
            var iFrame = new IEC_104_Header(new List<byte> { 0x68, 0x0E, 0x06, 0x00, 0x04, 0x00 });
            Assert.Equal(IEC104FrameType.IFrame, iFrame.FrameType);
            Assert.Equal(3, iFrame.TxIndex);
            Assert.Equal(2, iFrame.RxIndex);
        }
    
        [Fact]
        public void CDT_DecodesPushedTelemetryAndSignals()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var comm = new SCADA.Comm.TcpComm(new SCADA.Comm.NetConfig { RemoteIPAddress = "127.0.0.1", RemotePort = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port }))
                using (var station = listener.AcceptTcpClient())
                {
                    Assert.True(LoopbackPeer.WaitFor(() => comm.ConnectState == SCADA.CommonLib.ConnectStates.Connected));
                    var cdt = new CDT(comm, "1");
                    cdt.BeginListen("遥测0;遥测1;遥信0;遥信1;遥信2", 100);
                    // Sync word, control word (A frame, 2 info words), 遥测0/1 = 100 and -5 (12-bit
                    // two's complement), then 遥信0..31 with bits 0 and 2 set. Noise before the sync
                    // word is dropped.
                    var frame = new byte[]
                    {
                        0x55, 0xAA,
                        0xEB, 0x90, 0xEB, 0x90, 0xEB, 0x90,
                        0x71, 0x61, 0x02, 0x01, 0x00, 0x00,
                        0x00, 0x64, 0x00, 0xFB, 0x0F, 0x00,
                        0xF0, 0x05, 0x00, 0x00, 0x00, 0x00,
                    };
                    station.GetStream().Write(frame, 0, frame.Length);
                    Assert.True(LoopbackPeer.WaitFor(() => cdt.ListenReg["遥测1"].Value == -5));
                    Assert.Equal(100, cdt.ListenReg["遥测0"].Value);
                    Assert.Equal(1, cdt.ListenReg["遥信0"].Value);
                    Assert.Equal(0, cdt.ListenReg["遥信1"].Value);
                    Assert.Equal(1, cdt.ListenReg["遥信2"].Value);
                    cdt.Dispose();
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    
        [Fact]
        public void IEC102_ReadsTheEnergyTotalsOfItsLine()
        {
            using (var peer = new LoopbackPeer(buf =>
            {
                if (buf[0] != 0x68) { buf.RemoveAt(0); return new byte[0]; }
                if (buf.Count < 4 || buf.Count < 6 + buf[1] + (buf[2] << 8)) return null;
                var req = buf.Take(6 + buf[1] + (buf[2] << 8)).ToList();
                buf.RemoveRange(0, req.Count);
                var ack = new byte[] { 0x10, 0x00, 0x01, 0x00, 0x01, 0x16 };
                if (req[6] != 0x66 || req[11] != 0x10)
                    return ack;
                // One record (type 0x10) for line 0001 at 2024-05-06 07:08:09: forward active 12345.67,
                // inductive 1.5, capacitive 0, reverse 99.01 (4-byte BCD, low byte first, 2 decimals).
                var item = new List<byte> { 0x00, 0x01, 0x00, 0x24, 0x05, 0x06, 0x07, 0x08, 0x09 };
                foreach (var bcd in new[] { "01234567", "00000150", "00000000", "00009901" })
                    for (int k = 3; k >= 0; k--) item.Add(Convert.ToByte(bcd.Substring(k * 2, 2), 16));
                var user = new List<byte> { 0x08, 0x01, 0x00, 0x66, 0x01, 0x05, 0x01, 0x10 };
                user.AddRange(item);
                var frame = new List<byte> { 0x68, (byte)user.Count, 0x00, 0x68 };
                frame.AddRange(user);
                frame.Add((byte)user.Sum(b => b));
                frame.Add(0x16);
                return frame.ToArray();
            }))
            using (var comm = PlcProtocolTests.Connect(peer))
            {
                var meter = new IEC_102(comm, "1");
                meter.BeginListen("总电量时间;正向有功总电量;感性无功总电量;反向有功总电量", 200);
                // The record is written register by register, the reverse total last.
                Assert.True(LoopbackPeer.WaitFor(() => meter.ListenReg["正向有功总电量"].Double == 12345.67 && meter.ListenReg["反向有功总电量"].Double == 99.01));
                Assert.Equal(1.5, meter.ListenReg["感性无功总电量"].Double);
                Assert.Equal(99.01, meter.ListenReg["反向有功总电量"].Double);
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9).ToString(), meter.ListenReg["总电量时间"].StringValue);
                meter.Dispose();
            }
        }
    }
}
