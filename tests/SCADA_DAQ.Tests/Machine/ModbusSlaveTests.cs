using SCADA.Comm;
using SCADA.Drive.Modbus;
using SCADA_DAQ.Plugin.Machine.ModbusSlave;
using SCADA_DAQ.Tests.Drivers;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// The program's Modbus slave (its Sys_Service row) answers a Modbus-TCP master, as another program of the user's
    /// would reach it: the driver's ModbusTcp over a TcpComm.
    /// </summary>
    public class ModbusSlaveTests
    {
        [Fact]
        public void ProgramsSlaveAnswersTcpMasterForAllFunctionCodes()
        {
            using (var program = new MachineProgram())
            {
                program.Start();
                using (var comm = new TcpComm(new NetConfig { RemoteIPAddress = "127.0.0.1", RemotePort = program.ModbusSlavePort }))
                using (var master = new ModbusTcp(comm, 1))
                {
                    Assert.True(LoopbackPeer.WaitConnected(comm));
                    Assert.True(master.WriteReg("4X5", 1234));          // 06
                    Assert.True(master.WriteReg("4X10", 1, 2, 65535));  // 16
                    var hold = master.ReadNReg("4X5~4X12");             // 03
                    Assert.Equal(1234, hold["4X5"].Value);
                    Assert.Equal(0, hold["4X6"].Value);
                    Assert.Equal(2, hold["4X11"].Value);
                    Assert.Equal(65535, hold["4X12"].Value);

                    Assert.True(master.WriteReg("0X3", 1));             // 05
                    Assert.True(master.WriteReg("0X7", 1));
                    Assert.True(master.WriteReg("0X7", 0));
                    Assert.True(master.WriteReg("0X16", 1, 0, 1));      // 15
                    var coils = master.ReadNReg("0X0~0X31");            // 01
                    Assert.Equal(1, coils["0X3"].Value);
                    Assert.Equal(0, coils["0X7"].Value);
                    Assert.Equal(1, coils["0X16"].Value);
                    Assert.Equal(0, coils["0X17"].Value);
                    Assert.Equal(1, coils["0X18"].Value);

                    Assert.Equal(16, master.ReadNReg("1X0~1X15").Count); // 02
                    Assert.Equal(0, master.ReadNReg("3X0~3X1")["3X1"].Value); // 04
                }
                // a write-single answer echoes the request: FC 6 writing 4321 at 3, FC 5 setting and clearing coil 3,
                // each sent at once on a fresh connection, four rounds side by side
                Parallel.ForEach(Enumerable.Repeat(new[] { "00 01 00 00 00 06 01 06 00 03 10 E1", "00 02 00 00 00 06 01 05 00 03 FF 00", "00 03 00 00 00 06 01 05 00 03 00 00" }, 4).SelectMany(t => t), request =>
                {
                    using (var client = new TcpClient("127.0.0.1", program.ModbusSlavePort) { ReceiveTimeout = 5000 })
                    {
                        var bytes = request.Split(' ').Select(t => Convert.ToByte(t, 16)).ToArray();
                        client.GetStream().Write(bytes, 0, bytes.Length);
                        var answer = new byte[bytes.Length];
                        for (int read = 0, n = 1; read < answer.Length && n > 0; read += n)
                            n = client.GetStream().Read(answer, read, answer.Length - read);
                        Assert.Equal(bytes, answer);
                    }
                });
            }
        }
    }

    /// <summary>
    /// The slave service in-process: RTU frames over TCP, the station number filter, and a stop without a start.
    /// </summary>
    [Collection("Core")]
    public class ModbusSlaveServiceTests
    {
        [Fact]
        public void RtuOverTcpAnswersOnlyItsStationNumber()
        {
            var config = new ModbusSlaveConfig { Port = MachineProgram.FreePort(), DeviceAddress = 5, Protocol = ModbusWorkModel.ModbusRtu };
            var slave = new SlaveServer(config);
            Assert.True(slave.Start());
            try
            {
                using (var comm = new TcpComm(new NetConfig { RemoteIPAddress = "127.0.0.1", RemotePort = config.Port }))
                using (var station5 = new ModbusRtu(comm, 5))
                using (var station6 = new ModbusRtu(comm, 6))
                {
                    Assert.True(LoopbackPeer.WaitConnected(comm));
                    Assert.True(station5.WriteReg("4X1", 7, 8));
                    Assert.Equal(8, station5.ReadNReg("4X1~4X2")["4X2"].Value);
                    Assert.Empty(station6.ReadNReg("4X1~4X2"));
                    Assert.False(station6.WriteReg("4X1", 9));
                    Assert.Equal(7, station5.ReadNReg("4X1~4X2")["4X1"].Value);
                }
            }
            finally
            {
                slave.Stop();
            }
        }

        [Fact]
        public void StartWithUnknownProtocolFails()
        {
            var slave = new SlaveServer(new ModbusSlaveConfig { Port = MachineProgram.FreePort(), Protocol = (ModbusWorkModel)2 });
            Assert.ThrowsAny<Exception>(() => slave.Start());
        }

        [Fact]
        public void StopWithoutStartDoesNotThrow()
        {
            Assert.True(new SlaveServer(new ModbusSlaveConfig()).Stop());
        }
    }
}
