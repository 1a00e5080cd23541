using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SCADA.Comm;
using SCADA.CommonLib;
using Xunit;

namespace SCADA_DAQ.Tests.Drivers
{
    [Collection("Drivers")]
    public class LinkTests
    {
        static List<byte> Ascii(string s) => Encoding.ASCII.GetBytes(s).ToList();

        [Fact]
        public void TcpClientRequestReplyFramedByEndFlag()
        {
            // The peer answers "PING\n" with two replies in one write; each ReadBytes takes one frame.
            using (var peer = new LoopbackPeer(buf =>
            {
                int end = buf.IndexOf((byte)'\n');
                if (end < 0) return null;
                buf.RemoveRange(0, end + 1);
                return Encoding.ASCII.GetBytes("PONG\r\n");
            }))
            using (var comm = new TcpComm(new NetConfig { RemoteIPAddress = "127.0.0.1", RemotePort = peer.Port }))
            {
                Assert.True(LoopbackPeer.WaitConnected(comm));
                var reply = comm.ReadBytes(Ascii("PING\n"), new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { 0x0D, 0x0A } });
                Assert.Equal("PONG\r\n", Encoding.ASCII.GetString(reply.ToArray()));
                Assert.Equal(5, comm.TxCount);
            }
        }

        [Fact]
        public void ResponseInfoFramesByLengthEndFlagAndComputedLength()
        {
            var buffer = new ConcurrentList<byte>();
            var byLength = new ResponseInfo(ResponseType.Length) { Length = 4, ReceiveBuffer = buffer };
            var byFlag = new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { 0x0D, 0x0A }, ReceiveBuffer = buffer };
            // TPKT-like: 4 header bytes, total length in bytes 2-3.
            var computed = new ResponseInfo(ResponseType.LengthAndUnknownLength) { Length = 4, ComputeLengthFromData = d => (d[2] << 8) + d[3] - 4, ReceiveBuffer = buffer };

            buffer.AddRange(new byte[] { 1, 2, 3 });
            Assert.False(byLength.CheckResponseInfo(30, out _));
            buffer.AddRange(new byte[] { 4, 5 });
            Assert.True(byLength.CheckResponseInfo(30, out int len));
            Assert.Equal(4, len);

            buffer.Clear();
            buffer.AddRange(Ascii("AB\rC\r\nD"));
            Assert.True(byFlag.CheckResponseInfo(30, out len));
            Assert.Equal(6, len);

            buffer.Clear();
            buffer.AddRange(new byte[] { 3, 0, 0, 7, 9, 9 });
            Assert.False(computed.CheckResponseInfo(30, out _));
            // A byte arriving during the wait completes the frame before the timeout.
            var sw = Stopwatch.StartNew();
            ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(50); buffer.Add(9); });
            Assert.True(computed.CheckResponseInfo(2000, out len));
            Assert.Equal(7, len);
            Assert.True(sw.ElapsedMilliseconds < 1500);
        }

        [Fact]
        public void TcpServerKeepsSessionsAndRepliesToTheSender()
        {
            using (var server = new TcpServer(new NetConfig { LocalIPAddress = "127.0.0.1", LocalPort = 0 }, new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { (byte)'\n' } }))
            {
                var received = new List<(string, string)>();
                server.DataReceived += (s, e) =>
                {
                    lock (received) received.Add((e.Session.SessionID, e.ReceiveMsg));
                    e.Comm.SendBytes(Ascii("ACK:" + e.ReceiveMsg));
                };
                int port = server.LocalPoint.Port;
                using (var a = new TcpClient())
                using (var b = new TcpClient())
                {
                    a.Connect(IPAddress.Loopback, port);
                    b.Connect(IPAddress.Loopback, port);
                    Assert.True(LoopbackPeer.WaitFor(() => server.GetSessions().Count == 2));

                    // Sent in two pieces: the session frames it by the end flag.
                    a.GetStream().Write(Encoding.ASCII.GetBytes("HEL"), 0, 3);
                    Thread.Sleep(50);
                    a.GetStream().Write(Encoding.ASCII.GetBytes("LO\n"), 0, 3);
                    Assert.True(LoopbackPeer.WaitFor(() => { lock (received) return received.Count == 1; }));
                    Assert.Equal("HELLO\n", received[0].Item2);

                    a.ReceiveTimeout = 3000;
                    var buf = new byte[64];
                    int n = a.GetStream().Read(buf, 0, buf.Length);
                    Assert.Equal("ACK:HELLO\n", Encoding.ASCII.GetString(buf, 0, n));
                    Assert.Equal(0, b.Available);

                    // Closing a session drops it from the list.
                    server.CloseSocket(received[0].Item1);
                    Assert.Single(server.GetSessions());
                }
            }
        }

        [Fact]
        public void UdpRequestReplyFramedByLength()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
                var t = new Thread(() =>
                {
                    IPEndPoint from = null;
                    var req = peer.Receive(ref from);
                    var reply = req.Select(x => (byte)(x + 1)).ToArray();
                    peer.Send(reply, reply.Length, from);
                }) { IsBackground = true };
                t.Start();
                using (var comm = new UdpComm(new NetConfig { RemoteIPAddress = "127.0.0.1", RemotePort = port }))
                {
                    Assert.True(LoopbackPeer.WaitConnected(comm));
                    var reply = comm.ReadBytes(new List<byte> { 1, 2, 3 }, new ResponseInfo(ResponseType.Length) { Length = 3 });
                    Assert.Equal(new byte[] { 2, 3, 4 }, reply);
                }
            }
        }

        [Fact]
        public void SerialOverSocatPseudoTerminalPair()
        {
            var dir = Path.Combine(Path.GetTempPath(), "scada_pty_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var a = Path.Combine(dir, "a");
            var b = Path.Combine(dir, "b");
            var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={a} pty,raw,echo=0,link={b}") { UseShellExecute = false });
            try
            {
                Assert.True(LoopbackPeer.WaitFor(() => File.Exists(a) && File.Exists(b)));
                // Both ends raw without echo, as a serial line is.
                foreach (var end in new[] { a, b })
                    Process.Start(new ProcessStartInfo("stty", $"-F {end} raw -echo") { UseShellExecute = false }).WaitForExit();
                using (var peer = new FileStream(b, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
                using (var peerOut = new FileStream(b, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
                using (var comm = new SerialComm(new SerialPort(a, 9600, Parity.None, 8, StopBits.One)))
                {
                    Assert.True(LoopbackPeer.WaitConnected(comm));
                    var t = new Thread(() =>
                    {
                        var req = new byte[4];
                        int got = 0;
                        while (got < 4)
                            got += peer.Read(req, got, 4 - got);
                        var reply = Encoding.ASCII.GetBytes("+12.5 g\r\n");
                        peerOut.Write(reply, 0, reply.Length);
                        peerOut.Flush();
                    }) { IsBackground = true };
                    t.Start();
                    var resp = comm.ReadBytes(Ascii("READ"), new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { 0x0D, 0x0A } });
                    Assert.Equal("+12.5 g\r\n", Encoding.ASCII.GetString(resp.ToArray()));
                }
            }
            finally
            {
                try { socat.Kill(); } catch (Exception) { }
                socat.WaitForExit(2000);
                Directory.Delete(dir, true);
            }
        }
    }
}
