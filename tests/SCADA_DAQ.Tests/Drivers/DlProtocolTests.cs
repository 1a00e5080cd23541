using System;
using System.Collections.Generic;
using System.Linq;
using SCADA.Drive.DL;
using Xunit;

namespace SCADA_DAQ.Tests.Drivers
{
    /// <summary>
    /// Job 4 (power-grid protocols) against scripted peers on 127.0.0.1; the serial meters run
    /// over a TCP loopback link.
    /// </summary>
    public class DlProtocolTests
    {
        static byte Sum(IEnumerable<byte> bytes) => (byte)bytes.Aggregate(0, (a, b) => a + b);

        /// <summary>
        /// A DL/T645 meter: answers a read (control 0x11 for 2007, 0x01 for 1997) with the data
        /// identifier echoed and the BCD reading (+0x33).
        /// </summary>
        static byte[] Meter645(List<byte> buf, Func<List<byte>, byte[]> readingFor)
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
        }
    }
}
