using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SCADA.Comm;
using SCADA.CommonLib;
using SCADA.Drive.Delta;
using SCADA.Drive.Omron;
using Xunit;

namespace SCADA_DAQ.Tests.Drivers
{
    /// <summary>
    /// PLCs: Delta AH500 over Modbus TCP and Omron HostLink C-mode, each against a scripted
    /// peer on 127.0.0.1 (HostLink's serial frames run over a TCP loopback link).
    /// </summary>
    [Collection("Drivers")]
    public class PlcProtocolTests
    {
        internal static TcpComm Connect(LoopbackPeer peer)
        {
            // A reply now and then waits several hundred ms for the link's receive callback under
            // Mono, so the tests allow more than the default 500 ms.
            var comm = new TcpComm(new NetConfig { RemoteIPAddress = "127.0.0.1", RemotePort = peer.Port }) { RespondTimeOut = 3000 };
            Assert.True(LoopbackPeer.WaitFor(() => comm.ConnectState == ConnectStates.Connected));
            return comm;
        }

        /// <summary>
        /// A Modbus TCP slave over a register and a coil table (FC 1, 2, 3, 5, 6, 16).
        /// </summary>
        static byte[] ModbusSlave(List<byte> buf, Dictionary<int, int> regs, Dictionary<int, int> coils)
        {
            if (buf.Count < 6 || buf.Count < 6 + (buf[4] << 8) + buf[5]) return null;
            var frame = buf.Take(6 + (buf[4] << 8) + buf[5]).ToList();
            buf.RemoveRange(0, frame.Count);
            int fc = frame[7], addr = (frame[8] << 8) + frame[9], n = (frame[10] << 8) + frame[11];
            var pdu = new List<byte> { frame[6], (byte)fc };
            switch (fc)
            {
                case 1:
                case 2:
                    var bytes = new byte[(n + 7) / 8];
                    for (int i = 0; i < n; i++)
                        if (coils.TryGetValue(addr + i, out var c) && c != 0) bytes[i / 8] |= (byte)(1 << (i % 8));
                    pdu.Add((byte)bytes.Length); pdu.AddRange(bytes);
                    break;
                case 3:
                    pdu.Add((byte)(n * 2));
                    for (int i = 0; i < n; i++) { regs.TryGetValue(addr + i, out var v); pdu.Add((byte)(v >> 8)); pdu.Add((byte)v); }
                    break;
                case 5:
                    coils[addr] = frame[10] == 0xFF ? 1 : 0; pdu.AddRange(frame.Skip(8).Take(4));
                    break;
                case 6:
                    regs[addr] = n; pdu.AddRange(frame.Skip(8).Take(4));
                    break;
                case 16:
                    for (int i = 0; i < n; i++) regs[addr + i] = (frame[13 + 2 * i] << 8) + frame[14 + 2 * i];
                    pdu.AddRange(frame.Skip(8).Take(4));
                    break;
            }
            var reply = frame.Take(4).ToList();
            reply.Add((byte)(pdu.Count >> 8)); reply.Add((byte)pdu.Count);
            reply.AddRange(pdu);
            return reply.ToArray();
        }

        [Fact]
        public void DeltaAH500_MapsDevicesOntoModbusAddresses()
        {
            var regs = new Dictionary<int, int> { [100] = 1234, [101] = 42, [0xC000 + 5] = 7 };
            var coils = new Dictionary<int, int> { [0x4000 + 3] = 1, [0x6000 + 2] = 1 };
            using (var peer = new LoopbackPeer(buf => ModbusSlave(buf, regs, coils)))
            using (var comm = Connect(peer))
            {
                var plc = new AS200(comm, 1);
                var d = plc.ReadNReg("D100", 2);
                Assert.Equal(1234, d["D100"].Value);
                Assert.Equal(42, d["D101"].Value);
                // AH500's own areas: SR words and SM bits, each at its Modbus offset.
                Assert.Equal(7, plc.ReadNReg("SR5")["SR5"].Value);
                Assert.True(1 == plc.ReadNReg("SM3")["SM3"].Value, "SM3");
                Assert.True(0 == plc.ReadNReg("SM2")["SM2"].Value, "SM2");
                Assert.True(1 == plc.ReadNReg("X2")["X2"].Value, "X2");

                Assert.True(plc.WriteReg("D200", 55), "w1");
                Assert.Equal(55, regs[200]);
                Assert.True(plc.WriteReg("D300", 1, 2), "w2");
                Assert.Equal(2, regs[301]);
                Assert.True(plc.SetBit("Y3"), "y3");
                Assert.Equal(1, coils[0xA000 + 3]);
                // X is the input image and cannot be written.
                Assert.False(plc.WriteReg("X0", 1).IsSucceed);
            }
        }

        static string Fcs(string text) => text.Aggregate(0, (a, c) => a ^ c).ToString("X2");

        [Fact]
        public void OmronHostLinkCModel_ReadsAndWritesDataMemory()
        {
            var dm = new Dictionary<int, int> { [100] = 0x1234, [101] = 0xFFFE };
            bool corrupt = false;
            using (var peer = new LoopbackPeer(buf =>
            {
                int end = buf.IndexOf((byte)'\r');
                if (end < 0) return null;
                var req = Encoding.ASCII.GetString(buf.Take(end).ToArray());
                buf.RemoveRange(0, end + 1);
                Assert.Equal(Fcs(req.Substring(0, req.Length - 3)), req.Substring(req.Length - 3, 2));
                string head = req.Substring(0, 5), body;
                int addr = int.Parse(req.Substring(5, 4));
                if (head == "@01RD")
                {
                    int n = int.Parse(req.Substring(9, 4));
                    body = head + (addr >= 9000 ? "04" : "00" + string.Concat(Enumerable.Range(addr, n).Select(a => (dm.TryGetValue(a, out var v) ? v : 0).ToString("X4"))));
                }
                else
                {
                    var data = req.Substring(9, req.Length - 12);
                    for (int i = 0; i < data.Length / 4; i++) dm[addr + i] = Convert.ToInt32(data.Substring(i * 4, 4), 16);
                    body = head + "00";
                }
                return Encoding.ASCII.GetBytes(body + (corrupt ? "00" : Fcs(body)) + "*\r");
            }))
            using (var comm = Connect(peer))
            {
                var plc = new HostLinkCModel(comm, 1);
                var d = plc.ReadNReg("D100~D101");
                Assert.Equal(0x1234, d["D100"].Value);
                Assert.Equal(-2, d["D101"].Short);

                Assert.True(plc.WriteReg("D200", 0x0A0B, 7).ReturnValue);
                Assert.Equal(0x0A0B, dm[200]);
                Assert.Equal(7, dm[201]);

                // C mode writes no bits; an end code or a bad FCS gives no registers.
                Assert.False(plc.WriteReg("CIO0.01", 1));
                Assert.Empty(plc.ReadNReg("D9000"));
                corrupt = true;
                Assert.Empty(plc.ReadNReg("D100"));
            }
        }
    }
}
