using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SCADA.Comm;
using SCADA.CommonLib;
using SCADA.Drive;
using SCADA.Drive.Modbus;
using Xunit;

namespace SCADA_DAQ.Tests.Drivers
{
    [Collection("Drivers")]
    public class ModbusTests
    {
        /// <summary>
        /// A Modbus slave table written here: holding/input registers and coils/inputs, serving one PDU.
        /// </summary>
        sealed class Slave
        {
            public ushort[] Hold = new ushort[64];
            public ushort[] Input = new ushort[64];
            public bool[] Coils = new bool[64];
            public bool[] Inputs = new bool[64];

            public List<byte> Serve(byte unit, List<byte> pdu)
            {
                int fc = pdu[0], addr = (pdu[1] << 8) | pdu[2], qty = (pdu[3] << 8) | pdu[4];
                var r = new List<byte> { unit, (byte)fc };
                switch (fc)
                {
                    case 1:
                    case 2:
                        var bits = fc == 1 ? Coils : Inputs;
                        if (addr + qty > bits.Length) return new List<byte> { unit, (byte)(fc | 0x80), 2 };
                        r.Add((byte)((qty + 7) / 8));
                        for (int i = 0; i < qty; i += 8)
                        {
                            int b = 0;
                            for (int j = 0; j < 8 && i + j < qty; j++) if (bits[addr + i + j]) b |= 1 << j;
                            r.Add((byte)b);
                        }
                        break;
                    case 3:
                    case 4:
                        var regs = fc == 3 ? Hold : Input;
                        r.Add((byte)(qty * 2));
                        for (int i = 0; i < qty; i++) { r.Add((byte)(regs[addr + i] >> 8)); r.Add((byte)regs[addr + i]); }
                        break;
                    case 5: Coils[addr] = pdu[3] == 0xFF; r.AddRange(pdu.Skip(1).Take(4)); break;
                    case 6: Hold[addr] = (ushort)qty; r.AddRange(pdu.Skip(1).Take(4)); break;
                    case 15:
                        for (int i = 0; i < qty; i++) Coils[addr + i] = ((pdu[6 + i / 8] >> (i % 8)) & 1) == 1;
                        r.AddRange(pdu.Skip(1).Take(4)); break;
                    case 16:
                        for (int i = 0; i < qty; i++) Hold[addr + i] = (ushort)((pdu[6 + 2 * i] << 8) | pdu[7 + 2 * i]);
                        r.AddRange(pdu.Skip(1).Take(4)); break;
                }
                return r;
            }

            static int PduLength(IList<byte> pdu) => pdu[0] == 15 || pdu[0] == 16 ? (pdu.Count > 5 ? 6 + pdu[5] : int.MaxValue) : 5;

            static ushort Crc(IEnumerable<byte> data)
            {
                ushort crc = 0xFFFF;
                foreach (var b in data) { crc ^= b; for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1); }
                return crc;
            }

            public byte[] Tcp(List<byte> buf)
            {
                if (buf.Count < 6 || buf.Count < 6 + ((buf[4] << 8) | buf[5])) return null;
                int len = (buf[4] << 8) | buf[5];
                var reply = Serve(buf[6], buf.Skip(7).Take(len - 1).ToList());
                var frame = buf.Take(4).Concat(new[] { (byte)(reply.Count >> 8), (byte)reply.Count }).Concat(reply).ToArray();
                buf.RemoveRange(0, 6 + len);
                return frame;
            }

            public byte[] Rtu(List<byte> buf)
            {
                if (buf.Count < 8) return null;
                int n = 1 + PduLength(buf.Skip(1).ToList());
                if (buf.Count < n + 2) return null;
                var body = buf.Take(n).ToList();
                Assert.Equal(Crc(body), (ushort)(buf[n] | (buf[n + 1] << 8)));
                var reply = Serve(body[0], body.Skip(1).ToList());
                buf.RemoveRange(0, n + 2);
                var c = Crc(reply);
                return reply.Concat(new[] { (byte)c, (byte)(c >> 8) }).ToArray();
            }

            public byte[] Ascii(List<byte> buf)
            {
                int end = buf.IndexOf((byte)'\n');
                if (end < 0) return null;
                var text = Encoding.ASCII.GetString(buf.Take(end + 1).ToArray()).Trim();
                buf.RemoveRange(0, end + 1);
                var bytes = Enumerable.Range(0, (text.Length - 1) / 2).Select(i => Convert.ToByte(text.Substring(1 + 2 * i, 2), 16)).ToList();
                Assert.Equal(0, bytes.Sum(t => t) & 0xFF);
                var reply = Serve(bytes[0], bytes.Skip(1).Take(bytes.Count - 2).ToList());
                reply.Add((byte)(-reply.Sum(t => t) & 0xFF));
                return Encoding.ASCII.GetBytes(":" + string.Concat(reply.Select(t => t.ToString("X2"))) + "\r\n");
            }
        }

        static void Exercise(BaseModbus device, Slave slave)
        {
            Assert.True(LoopbackPeer.WaitConnected(device.Comm));
            slave.Hold[2] = 0x1234; slave.Hold[3] = 0xFFFE;
            slave.Input[1] = 77;
            slave.Coils[3] = true; slave.Coils[17] = true;

            var hold = device.ReadNReg("4X2", 2);
            Assert.Equal(0x1234, hold["4X2"].Value);
            Assert.Equal((short)-2, hold["4X3"].Short);
            Assert.Equal(77, device.ReadNReg("3X1", 1)["3X1"].Value);
            var coils = device.ReadNReg("0X2~0X17");
            Assert.Equal(16, coils.Count);
            Assert.Equal(1, coils["0X3"].Value);
            Assert.Equal(0, coils["0X4"].Value);
            Assert.Equal(1, coils["0X17"].Value);

            var w = device.WriteReg("4X10", 500);
            Assert.True(w, "4X10 " + w.ErrorMessage);
            w = device.WriteReg("4X11", 1, 2, 3);
            Assert.True(w, "4X11 " + w.ErrorMessage);
            w = device.SetBit("0X5");
            Assert.True(w, "0X5 " + w.ErrorMessage);
            w = device.WriteReg("0X20", 1, 0, 1);
            Assert.True(w, "0X20 " + w.ErrorMessage);
            Assert.Equal(new ushort[] { 500, 1, 2, 3 }, slave.Hold.Skip(10).Take(4).ToArray());
            Assert.True(slave.Coils[5]);
            Assert.Equal(new[] { true, false, true }, slave.Coils.Skip(20).Take(3).ToArray());

            // Scale 10: "50" is written as the raw 5, to the device and to a memory register's own value.
            device.SetRegAnnotation(new[] { new RegAnnotation { RegName = "4X30", Scale = 10, Offset = 0 } });
            var scaled = device.GetRegisters("4X30")["4X30"];
            Assert.True(scaled.WriteReg("50"));
            Assert.Equal(5, slave.Hold[30]);
            scaled.RegKind = RegKind.Memnory;
            Assert.True(scaled.WriteReg("50"));
            Assert.Equal(5, scaled.Value);

            // Read-only areas are refused before anything is sent; an exception reply is a failed read.
            Assert.False(device.WriteReg("3X0", 1));
            Assert.Empty(device.ReadNReg("1X70~1X71"));
        }

        [Fact]
        public void ModbusTcpMasterReadsAndWrites()
        {
            var slave = new Slave();
            using (var peer = new LoopbackPeer(slave.Tcp))
            using (var comm = new TcpComm(new NetConfig { RemoteIPAddress = "127.0.0.1", RemotePort = peer.Port }))
            using (var device = new ModbusTcp(comm, 1))
            {
                Exercise(device, slave);
            }
        }

        [Fact]
        public void ModbusRtuMasterReadsAndWritesOverTcpLink()
        {
            var slave = new Slave();
            using (var peer = new LoopbackPeer(slave.Rtu))
            using (var comm = new TcpComm(new NetConfig { RemoteIPAddress = "127.0.0.1", RemotePort = peer.Port }))
            using (var device = new ModbusRtu(comm, 7))
            {
                Exercise(device, slave);
            }
        }

        [Fact]
        public void ModbusAsciiMasterReadsAndWritesOverTcpLink()
        {
            var slave = new Slave();
            using (var peer = new LoopbackPeer(slave.Ascii))
            using (var comm = new TcpComm(new NetConfig { RemoteIPAddress = "127.0.0.1", RemotePort = peer.Port }))
            using (var device = new ModbusASCII(comm, 3))
            {
                Exercise(device, slave);
            }
        }

        [Fact]
        public void ListenedRegistersFollowTheDeviceThroughTheScanThread()
        {
            var slave = new Slave();
            slave.Hold[0] = 11; slave.Hold[1] = 22; slave.Coils[1] = true;
            using (var peer = new LoopbackPeer(slave.Tcp))
            using (var comm = new TcpComm(new NetConfig { RemoteIPAddress = "127.0.0.1", RemotePort = peer.Port }))
            using (var device = new ModbusTcp(comm, "1"))
            {
                device.DeviceID = "PLC1";
                device.SetRegAnnotation(new[] { new RegAnnotation { RegName = "4X1", Variable = "Speed", Scale = 1, Offset = 0 } });
                var changed = new List<string>();
                device.RegReadValueChanged += (s, e) => { lock (changed) changed.Add(((RegInfo)s).RegName); };
                device.BeginListen("4X0~4X1,0X0~0X1", 50);
                Assert.True(LoopbackPeer.WaitFor(() => device["Speed"]?.Value == 22 && device.ListenReg["0X1"].Value == 1));
                Assert.Equal(11, device["4X0"].Value);
                Assert.Equal(ConnectStates.Connected, device.ConnectState);

                slave.Hold[1] = 23;
                Assert.True(LoopbackPeer.WaitFor(() => device["Speed"].Value == 23));
                lock (changed) Assert.Contains("4X1", changed);
                Assert.True(LoopbackPeer.WaitFor(() => device.SystemReg["Sys_TotalScanCount"].Int64 > 1));
            }
        }
    }
}
