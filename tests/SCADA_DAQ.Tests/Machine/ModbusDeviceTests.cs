using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// A Modbus-TCP device from DeviceCfg.json reading a loopback slave: the slave's holding registers reach the
    /// device's listened registers, and the device's connect and run state follow the slave coming and going.
    /// </summary>
    public class ModbusDeviceTests
    {
        [Fact]
        public void ModbusTcpDeviceReadsTheSlaveAndGoesOfflineWhenTheSlaveGoesAway()
        {
            using (var slave = new LoopbackModbusSlave())
            using (var program = new MachineProgram())
            {
                slave.Registers[3] = 4321;
                var cfgFile = Path.Combine(program.Dir, "DeviceCfg.json");
                var cfg = JObject.Parse(File.ReadAllText(cfgFile));
                var device = (JObject)cfg["Devices"][0];
                device["DeviceID"] = "Plc1";
                device["Simulated"] = false;
                device["CommWay"] = "SCADA.Comm.TcpComm";
                device["ComInfo"] = new JObject { ["CommType"] = "SCADA.Comm.TcpComm", ["IPAddress"] = "127.0.0.1", ["Port"] = slave.Port };
                File.WriteAllText(cfgFile, cfg.ToString());
                program.Start();

                var regs = MachineProgram.WaitFor(() => (JObject)program.Rpc("GetListenReg", "Plc1")["Data"], t => (string)t["4X3"]["Reading"] == "4321");
                Assert.Equal("0", (string)regs["4X0"]["Reading"]);
                var info = (JObject)program.Rpc("GetMachineRunInfo", new JObject())["Data"][0];
                Assert.False((bool)info["Simulated"]);
                Assert.Equal(1, (int)info["ConnectState"]);   // Connected
                Assert.Equal(2, (int)info["DeviceRunState"]); // Auto

                // a value the slave changes is read again; a write from the program reaches the slave
                slave.Registers[3] = 77;
                MachineProgram.WaitFor(() => (JObject)program.Rpc("GetListenReg", "Plc1")["Data"], t => (string)t["4X3"]["Reading"] == "77");
                Assert.True((bool)program.Rpc("WriteSignalReg", "Plc1", "4X5", "99")["Data"]);
                Assert.Equal(99, slave.Registers[5]);

                slave.Dispose();
                info = MachineProgram.WaitFor(() => (JObject)program.Rpc("GetMachineRunInfo", new JObject())["Data"][0], t => (int)t["DeviceRunState"] == 1, 20); // Offline
                Assert.NotEqual(1, (int)info["ConnectState"]); // no longer Connected

                // the slave back on its port: the device connects again and runs
                using (var again = new LoopbackModbusSlave(slave.Port))
                {
                    again.Registers[3] = 5;
                    info = MachineProgram.WaitFor(() => (JObject)program.Rpc("GetMachineRunInfo", new JObject())["Data"][0], t => (int)t["DeviceRunState"] == 2, 30);
                    Assert.Equal(1, (int)info["ConnectState"]);
                    MachineProgram.WaitFor(() => (JObject)program.Rpc("GetListenReg", "Plc1")["Data"], t => (string)t["4X3"]["Reading"] == "5");
                }
            }
        }
    }

    /// <summary>
    /// A Modbus-TCP slave on a free loopback port answering function codes 3 (read holding registers), 6 and 16
    /// (write) from an array of 100 registers. Dispose closes the listener and every connection.
    /// </summary>
    public class LoopbackModbusSlave : IDisposable
    {
        public ushort[] Registers { get; } = new ushort[100];
        public int Port { get; }
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private volatile bool disposed;

        public LoopbackModbusSlave(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                while (!disposed)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    lock (clients) clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                var header = new byte[7];
                while (!disposed)
                {
                    if (!ReadAll(stream, header, 7)) return;
                    var pdu = new byte[(header[4] << 8 | header[5]) - 1];
                    if (!ReadAll(stream, pdu, pdu.Length)) return;
                    int address = pdu[1] << 8 | pdu[2], count = pdu[3] << 8 | pdu[4];
                    var reply = new List<byte> { pdu[0] };
                    lock (Registers)
                    {
                        if (pdu[0] == 3)
                        {
                            reply.Add((byte)(count * 2));
                            for (int i = 0; i < count; i++) { reply.Add((byte)(Registers[address + i] >> 8)); reply.Add((byte)Registers[address + i]); }
                        }
                        else if (pdu[0] == 6)
                        {
                            Registers[address] = (ushort)count;
                            reply.AddRange(pdu.Skip(1).Take(4));
                        }
                        else if (pdu[0] == 16)
                        {
                            for (int i = 0; i < count; i++) Registers[address + i] = (ushort)(pdu[6 + i * 2] << 8 | pdu[7 + i * 2]);
                            reply.AddRange(pdu.Skip(1).Take(4));
                        }
                        else
                        {
                            reply = new List<byte> { (byte)(pdu[0] | 0x80), 1 };
                        }
                    }
                    var frame = header.Take(4).Concat(new[] { (byte)((reply.Count + 1) >> 8), (byte)(reply.Count + 1), header[6] }).Concat(reply).ToArray();
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception) { }
        }

        private static bool ReadAll(NetworkStream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            listener.Stop();
            lock (clients) clients.ForEach(t => t.Close());
        }
    }
}
