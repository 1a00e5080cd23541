using Newtonsoft.Json.Linq;
using SCADA_DAQ.Tests.Drivers;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// The program relays bytes between the channels of DeviceCfg.json's DataTransmitItems (TCP server, TCP client, UDP,
    /// a serial line on a socat pty pair) in the item's direction, and reports its counters over RPC.
    /// </summary>
    public class DataTransmitTests
    {
        static byte[] Read(Stream stream, int count)
        {
            var buffer = new byte[count];
            int got = 0;
            while (got < count)
            {
                int n = stream.Read(buffer, got, count - got);
                if (n <= 0) break;
                got += n;
            }
            return buffer.Take(got).ToArray();
        }

        static string Text(Stream stream, int count) => Encoding.ASCII.GetString(Read(stream, count));

        static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        static TcpClient Accept(TcpListener listener)
        {
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(TimeSpan.FromSeconds(20)), "the program did not connect to the peer");
            accept.Result.ReceiveTimeout = 5000;
            return accept.Result;
        }

        static TcpClient Connect(int port)
        {
            var client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            client.ReceiveTimeout = 5000;
            return client;
        }

        static JObject Tcp(string ip, int port) => new JObject { ["CommType"] = "SCADA.Comm.TcpComm", ["IPAddress"] = ip, ["Port"] = port };

        static JObject Item(string name, string src, JObject srcInfo, string dst, JObject dstInfo, int model) => new JObject
        {
            ["GroupName"] = "测试", ["TransmitTask"] = name, ["SrcChannel"] = src, ["SrcComInfo"] = srcInfo,
            ["DstChannel"] = dst, ["DstComInfo"] = dstInfo, ["TransmitModel"] = model,
        };

        [Fact]
        public void BytesAreRelayedBetweenTcpUdpAndSerialChannelsInEachItemsDirection()
        {
            var dir = Path.Combine(Path.GetTempPath(), "scada_pty_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var ptyProgram = Path.Combine(dir, "a");
            var ptyTest = Path.Combine(dir, "b");
            var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={ptyProgram} pty,raw,echo=0,link={ptyTest}") { UseShellExecute = false });
            var tcpPeer = new TcpListener(IPAddress.Loopback, 0);
            var serialPeer = new TcpListener(IPAddress.Loopback, 0);
            var udpPeer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)) { Client = { ReceiveTimeout = 1500 } };
            try
            {
                tcpPeer.Start();
                serialPeer.Start();
                int relayServer = MachineProgram.FreePort(), udpLocal = MachineProgram.FreePort(), udpServer = MachineProgram.FreePort();
                using (var program = new MachineProgram())
                {
                    var items = new JArray
                    {
                        // a client of the program's TCP server <-> a TCP peer, both ways
                        Item("tcp", "SCADA.Comm.TcpServer", new JObject { ["CommType"] = "SCADA.Comm.TcpServer", ["LocalPort"] = relayServer },
                            "SCADA.Comm.TcpComm", Tcp("127.0.0.1", ((IPEndPoint)tcpPeer.LocalEndpoint).Port), 0),
                        // UDP datagrams -> clients of the program's TCP server, only that way
                        Item("udp", "SCADA.Comm.UdpComm", new JObject { ["CommType"] = "SCADA.Comm.UdpComm", ["IPAddress"] = "127.0.0.1", ["Port"] = ((IPEndPoint)udpPeer.Client.LocalEndPoint).Port, ["LocalIPAddress"] = "127.0.0.1", ["LocalPort"] = udpLocal },
                            "SCADA.Comm.TcpServer", new JObject { ["CommType"] = "SCADA.Comm.TcpServer", ["LocalPort"] = udpServer }, 1),
                        // a serial line <- a TCP peer, only that way
                        Item("serial", "SCADA.Comm.SerialComm", new JObject { ["CommType"] = "SCADA.Comm.SerialComm", ["PortName"] = ptyProgram, ["BaudRate"] = 9600 },
                            "SCADA.Comm.TcpComm", Tcp("127.0.0.1", ((IPEndPoint)serialPeer.LocalEndpoint).Port), 2),
                        // a channel type nobody knows fails only its own item; a disabled item is not run
                        Item("unknown", "SCADA.Comm.NoSuchComm", Tcp("127.0.0.1", 1), "SCADA.Comm.TcpComm", Tcp("127.0.0.1", 1), 0),
                        new JObject(Item("disabled", "SCADA.Comm.TcpComm", Tcp("127.0.0.1", 1), "SCADA.Comm.TcpComm", Tcp("127.0.0.1", 1), 0)) { ["IsEnable"] = false },
                    };
                    File.WriteAllText(Path.Combine(program.Dir, "DeviceCfg.json"), new JObject { ["Devices"] = new JArray(), ["DataTransmitItems"] = items }.ToString());
                    Assert.True(LoopbackPeer.WaitFor(() => File.Exists(ptyProgram) && File.Exists(ptyTest)));
                    program.Start();
                    var names = ((JArray)program.Rpc("GetDataTransmitTask", new JObject())["Data"]).Select(t => (string)t["Config"]["TransmitTask"]);
                    Assert.Equal(new[] { "tcp", "udp", "serial" }, names);

                    using (var peer = Accept(tcpPeer))
                    using (var client = Connect(relayServer))
                    {
                        Write(client.GetStream(), "ping");
                        Assert.Equal("ping", Text(peer.GetStream(), 4));
                        Write(peer.GetStream(), "pong!");
                        Assert.Equal("pong!", Text(client.GetStream(), 5));

                        using (var udpClient = new UdpClient())
                        using (var serverClient = Connect(udpServer))
                        {
                            Assert.True(LoopbackPeer.WaitFor(() => (int)Task(program, "udp")["Monitor"]["DstClientCount"] == 1));
                            udpClient.Send(Encoding.ASCII.GetBytes("datagram"), 8, new IPEndPoint(IPAddress.Loopback, udpLocal));
                            Assert.Equal("datagram", Text(serverClient.GetStream(), 8));
                            Write(serverClient.GetStream(), "back");
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            Assert.Throws<SocketException>(() => udpPeer.Receive(ref from));
                        }

                        using (var serialLink = Accept(serialPeer))
                        using (var line = new FileStream(ptyTest, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
                        using (var lineOut = new FileStream(ptyTest, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
                        {
                            Assert.True(LoopbackPeer.WaitFor(() => (int)Task(program, "serial")["Monitor"]["SrcClientCount"] == 1));
                            Write(serialLink.GetStream(), "to-line");
                            Assert.Equal("to-line", Text(line, 7));
                            Write(lineOut, "from-line");
                            serialLink.ReceiveTimeout = 1500;
                            Assert.Throws<IOException>(() => serialLink.GetStream().Read(new byte[16], 0, 16));
                        }

                        var tcp = (JObject)Task(program, "tcp")["Monitor"];
                        Assert.Equal(4, (long)tcp["RxCount"]);
                        Assert.Equal(5, (long)tcp["TxCount"]);
                        Assert.Equal(1, (int)tcp["SrcClientCount"]);
                        Assert.Equal(1, (int)tcp["DstClientCount"]);
                        var udp = (JObject)Task(program, "udp")["Monitor"];
                        Assert.Equal(8, (long)udp["RxCount"]);
                        Assert.Equal(4, (long)udp["TxCount"]); // counted, not sent on
                        var serial = (JObject)Task(program, "serial")["Monitor"];
                        Assert.Equal(9, (long)serial["RxCount"]);
                        Assert.Equal(7, (long)serial["TxCount"]);
                    }
                }
            }
            finally
            {
                tcpPeer.Stop();
                serialPeer.Stop();
                udpPeer.Close();
                try { socat.Kill(); } catch (Exception) { }
                socat.WaitForExit(2000);
                Directory.Delete(dir, true);
            }
        }

        static JObject Task(MachineProgram program, string name)
        {
            var response = program.Rpc("GetDataTransmitTask", new JObject { ["TaskName"] = name });
            return (JObject)((JArray)response["Data"]).Single(t => (string)t["Config"]["TransmitTask"] == name);
        }
    }
}
