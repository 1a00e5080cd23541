using System;
using System.Collections.Generic;
using System.Linq;
using SCADA.Comm;
using SCADA.Drive.Siemens.S7Comm;
using Xunit;

namespace SCADA_DAQ.Tests.Drivers
{
    [Collection("Drivers")]
    public class S7Tests
    {
        /// <summary>
        /// A loopback S7comm responder: COTP connect, setup communication (PDU 240), read/write var
        /// on DB1 and the M area.
        /// </summary>
        sealed class S7Responder
        {
            public byte[] Db1 = new byte[64];
            public byte[] M = new byte[16];
            public int Connects;

            byte[] Area(byte code) => code == 0x84 ? Db1 : M;

            static byte[] Tpkt(List<byte> body)
            {
                int len = body.Count + 4;
                return new byte[] { 3, 0, (byte)(len >> 8), (byte)len }.Concat(body).ToArray();
            }

            static List<byte> Ack(int paramLen, int dataLen) =>
                new List<byte> { 0x02, 0xF0, 0x80, 0x32, 0x03, 0, 0, 0, 1, (byte)(paramLen >> 8), (byte)paramLen, (byte)(dataLen >> 8), (byte)dataLen, 0, 0 };

            public byte[] Handle(List<byte> buf)
            {
                if (buf.Count < 4 || buf.Count < ((buf[2] << 8) | buf[3])) return null;
                int len = (buf[2] << 8) | buf[3];
                var f = buf.Take(len).ToList();
                buf.RemoveRange(0, len);
                if (f[5] == 0xE0)
                {
                    Connects++;
                    var cc = f.Skip(4).ToList();
                    cc[1] = 0xD0;
                    return Tpkt(cc);
                }
                int p = 17; // parameter start: TPKT 4 + COTP 3 + header 10
                byte fn = f[p];
                if (fn == 0xF0)
                {
                    var r = Ack(8, 0);
                    r.AddRange(new byte[] { 0xF0, 0, 0, 1, 0, 1, 0, 240 });
                    return Tpkt(r);
                }
                int count = f[p + 1];
                int dataPos = p + 2 + count * 12;
                var results = new List<byte>();
                var writeCodes = new List<byte>();
                for (int i = 0; i < count; i++)
                {
                    int it = p + 2 + i * 12;
                    int tsize = f[it + 3], n = (f[it + 4] << 8) | f[it + 5];
                    var mem = Area(f[it + 8]);
                    int bitAddr = (f[it + 9] << 16) | (f[it + 10] << 8) | f[it + 11];
                    if (fn == 0x04)
                    {
                        results.AddRange(new byte[] { 0xFF, 0x04, (byte)((n * 8) >> 8), (byte)(n * 8) });
                        results.AddRange(mem.Skip(bitAddr / 8).Take(n));
                    }
                    else
                    {
                        int bits = (f[dataPos + 2] << 8) | f[dataPos + 3];
                        if (tsize == 0x01)
                        {
                            if (f[dataPos + 4] != 0) mem[bitAddr / 8] |= (byte)(1 << (bitAddr % 8));
                            else mem[bitAddr / 8] &= (byte)~(1 << (bitAddr % 8));
                        }
                        else
                        {
                            Array.Copy(f.ToArray(), dataPos + 4, mem, bitAddr / 8, bits / 8);
                        }
                        int itemLen = 4 + (tsize == 0x01 ? 1 : bits / 8);
                        dataPos += itemLen + (itemLen % 2);
                        writeCodes.Add(0xFF);
                    }
                }
                var reply = Ack(2, fn == 0x04 ? results.Count : writeCodes.Count);
                reply.AddRange(new[] { fn, (byte)count });
                reply.AddRange(fn == 0x04 ? results : writeCodes);
                return Tpkt(reply);
            }
        }

        [Fact]
        public void S7_1200ReadsAndWritesAgainstLoopbackResponder()
        {
            var plc = new S7Responder();
            plc.Db1[0] = 0x12; plc.Db1[1] = 0x34; plc.Db1[2] = 0xFF; plc.Db1[3] = 0xFE;
            plc.Db1[4] = 0b0000_0101;
            plc.M[1] = 0x80;
            using (var peer = new LoopbackPeer(plc.Handle))
            using (var comm = new TcpComm(new NetConfig { RemoteIPAddress = "127.0.0.1", RemotePort = peer.Port }))
            using (var s7 = new S7_1200(comm, 1))
            {
                Assert.True(LoopbackPeer.WaitConnected(comm));
                var words = s7.ReadNReg("DB1.DBW0~2");
                Assert.Equal(0x1234, words["DB1.DBW0"].Value);
                Assert.Equal((short)-2, words["DB1.DBW2"].Short);
                var bits = s7.ReadNReg("DB1.DBX4.0~DB1.DBX4.2");
                Assert.Equal(new[] { 1, 0, 1 }, new[] { "DB1.DBX4.0", "DB1.DBX4.1", "DB1.DBX4.2" }.Select(t => bits[t].Value.Value).ToArray());
                // Non-DB areas go through the S7-200 SMART base.
                Assert.Equal(1, s7.ReadNReg("M1.7~M1.7")["M1.7"].Value);
                Assert.Equal(0x80, s7.ReadNReg("MB1~1")["MB1"].Value);

                Assert.True(s7.WriteReg("DB1.DBW6", 0x0A0B));
                Assert.True(s7.WriteReg("DB1.DBX4.1", 1));
                Assert.True(s7.WriteReg("MW2", 0x0102));
                Assert.Equal(new byte[] { 0x0A, 0x0B }, plc.Db1.Skip(6).Take(2).ToArray());
                Assert.Equal(0b0000_0111, plc.Db1[4]);
                Assert.Equal(new byte[] { 1, 2 }, plc.M.Skip(2).Take(2).ToArray());

                // One write request carries several variables.
                Assert.True(s7.WriteMulReg(new Dictionary<string, object[]> { ["DB1.DBB10"] = new object[] { (byte)7 }, ["DB1.DBB20"] = new object[] { (byte)9 } }));
                Assert.Equal(7, plc.Db1[10]);
                Assert.Equal(9, plc.Db1[20]);
                // The COTP connection is made once and reused.
                Assert.Equal(1, plc.Connects);
            }
        }
    }
}
