using SCADA;
using SCADA.Comm;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;
using SCADA.Drive.Modbus;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace SCADA_DAQ.Plugin.Machine.ModbusSlave
{
    [DisplayName("Modbus服务器")]
    [Description("提供ModbusSlave服务")]

    public class SlaveServer : BaseService<ModbusSlaveConfig>
    {
        /// <summary>
        /// Static, so every server instance shares this lock object.
        /// </summary>
        static object syncObj = new object();

        private TcpServer comm;
        /// <summary>
        /// Holding registers cover addresses 0 to 65534, one fewer than the input registers.
        /// </summary>
        private ushort[] HoldValues { get; set; } = new ushort[1024 * 64 - 1];
        private ushort[] InPutValues { get; set; } = new ushort[1024 * 64];

        /// <summary>
        /// 8192 bytes hold 65536 coil bits, with bit n at byte n/8 and bit n%8.
        /// </summary>
        private byte[] Coils { get; set; } = new byte[8192];

        private byte[] InputCoils { get; set; } = new byte[8192];

        public SlaveServer(ModbusSlaveConfig confg) : base(confg)
        {
            Log = SCADA.CommonLib.LoggerHelper.Logger.CreateLogger(this.GetType());
        }

        public override bool Start()
        {
            base.Start();


            // When the configured port is busy, the next free one is taken and written back into
            // Config.
            while (SocketEx.PortIsUsed(this.Config.Port))
            {
                this.Config.Port++;
            }
            try
            {
                ResponseInfo TcpResponseInfo = new ResponseInfo(ResponseType.Unknown)
                {
                    Length = 8,
                    ComputeLengthFromData = data =>
                    {
                        // The length callback reads function code 0x0F or 0x10 from byte 1 and
                        // takes its extra length from byte 6.
                        if (data[1] == 0x0f || data[1] == 0x10)
                        {
                            return data[6] + 1;
                        }
                        return 0;
                    }
                };

                ResponseInfo RtuResponseInfo = new ResponseInfo(ResponseType.Unknown)
                {
                    Length = 12,
                    ComputeLengthFromData = data =>
                    {
                        // A nonzero value in bytes 2 or 3 makes the callback ask for 1024 bytes.
                        // Otherwise it uses byte 5 minus 6.
                        if (data[2] != 0 || data[3] != 0)
                        {
                            return 1024;
                        }
                        else
                        {
                            return data[5] - 6;
                        }
                    }
                };

                // The RTU setting is paired with TcpResponseInfo and the TCP setting with
                // RtuResponseInfo.
                if (Config.Protocol == ModbusWorkModel.ModbusRtu)
                {
                    comm = new TcpServer(new NetConfig()
                    {
                        LocalPort = this.Config.Port,

                    }, TcpResponseInfo);
                }
                else if (Config.Protocol == ModbusWorkModel.ModbusTcp)
                {
                    comm = new TcpServer(new NetConfig()
                    {
                        LocalPort = this.Config.Port,

                    }, RtuResponseInfo);
                }


                Log.Info($"Modbus 服务器已启动,端口:{this.Config.Port}");
                comm.DataReceived += Comm_DataReceived;
            }
            catch (Exception ex)
            {
                // Rethrown, so ServiceHost marks the service as failed to start.
                throw;
            }
            return true;
        }

        private void Comm_DataReceived(object sender, DataReceivedEventArg e)
        {
            var data = e.ReceivedData;
            if (data.Count <= 0)
            {
                return;
            }

            BaseModbusCmd receiveCmd = null;
            // With neither protocol configured, the frame length from the response info decides
            // the protocol, and TCP is the default.
            var realProtocol = ModbusWorkModel.ModbusTcp;

            if (Config.Protocol == ModbusWorkModel.ModbusTcp)
            {
                realProtocol = ModbusWorkModel.ModbusTcp;
            }
            else if (Config.Protocol == ModbusWorkModel.ModbusRtu)
            {
                realProtocol = ModbusWorkModel.ModbusRtu;
            }
            else if (e.ResponseInfo.Length == 6)
            {
                realProtocol = ModbusWorkModel.ModbusTcp; ;
            }
            else if (e.ResponseInfo.Length == 8)
            {
                realProtocol = ModbusWorkModel.ModbusRtu;
            }

            if (realProtocol == ModbusWorkModel.ModbusTcp)
            {

                //tcp转RTU
                var newRtuData = data.Skip(6).ToList();
                newRtuData.AddRange(BitConverter.GetBytes(ScadaExtersion.CheckCRC(newRtuData)));

                try
                {
                    receiveCmd = new ModbusRtuCmd(newRtuData);
                }
                catch (Exception ex)
                {
                }

            }
            else if (realProtocol == ModbusWorkModel.ModbusRtu)
            {
                receiveCmd = new ModbusRtuCmd(data);
            }


            // A device address of 0 means any station is answered.
            if (Config.DeviceAddress != 0)
            {
                if (receiveCmd != null && receiveCmd.DeviceAddress != this.Config.DeviceAddress)
                {
                    return;
                }
            }


            if (receiveCmd != null)
            {
                ModbusResponseCmd sendCmd = new ModbusResponseCmd
                {
                    DataDirect = receiveCmd.DataDirect,
                    DeviceAddress = receiveCmd.DeviceAddress,
                    Address = receiveCmd.Address,
                    RegArea = receiveCmd.RegArea,
                    DataLength = receiveCmd.DataLength,
                    FunCode = receiveCmd.FunCode,
                    WriteParams = receiveCmd.WriteParams,
                };
                if (receiveCmd.FunCode == ModbusFunCode.ReadCoils) //线圈
                {
                    // Every handler drops an out-of-range or short request silently, and no
                    // exception reply is sent.
                    if (!IsInRange(receiveCmd.Address, receiveCmd.DataLength, Coils.Length * 8))
                    {
                        return;
                    }
                    List<int> vals = new List<int>();
                    // Coils are read one bit at a time, LSB first. For example, address 10 is byte
                    // 1, bit 2.
                    for (int i = 0; i < receiveCmd.DataLength; i += 8)
                    {
                        for (int j = 0; j < 8; j++)
                        {
                            if (i + j >= receiveCmd.DataLength)
                            {
                                break;
                            }
                            var index = receiveCmd.Address + i + j;
                            int valIndex = index % 8;
                            int regIndex = (index - index % 8) / 8;
                            var tempByte = Coils[regIndex];
                            vals.Add((tempByte >> valIndex) & 1);
                        }
                    }
                    sendCmd.WriteParams = vals;
                }
                else if (receiveCmd.FunCode == ModbusFunCode.WriteCoils) //写线圈
                {
                    List<int> gyvals = receiveCmd.WriteParams;
                    var dataLength = receiveCmd.DataLength;
                    if (!IsInRange(receiveCmd.Address, dataLength, Coils.Length * 8) || gyvals == null || gyvals.Count < dataLength)
                    {
                        return;
                    }
                    for (int i = 0; i < dataLength; i++)
                    {
                        var index = receiveCmd.Address + i;
                        int valIndex = index % 8;
                        int regIndex = (index - index % 8) / 8;
                        if (gyvals[i] == 1)
                        {
                            Coils[regIndex] = Coils[regIndex].SetBit(valIndex);
                        }
                        else
                        {
                            Coils[regIndex] = Coils[regIndex].ReSetBit(valIndex);
                        }
                    }
                }
                else if (receiveCmd.FunCode == ModbusFunCode.WriteCoil) //写单个线圈
                {

                    List<int> gyvals = receiveCmd.WriteParams;
                    // For a single coil, the first 8 parameter bits are combined. Only all ones
                    // (for example, 0xFF) sets the coil, and anything else clears it.
                    if (!IsInRange(receiveCmd.Address, 1, Coils.Length * 8) || gyvals == null || gyvals.Count < 8)
                    {
                        return;
                    }

                    var index = receiveCmd.Address;
                    int valIndex = index % 8;
                    int regIndex = (index - index % 8) / 8;

                    int c = 0;
                    for (int j = 0; j < 8; j++)
                    {
                        c |= gyvals[j] << (j);
                    }
                    if (c == 255)
                    {
                        Coils[regIndex] = Coils[regIndex].SetBit(valIndex);
                    }
                    else
                    {
                        Coils[regIndex] = Coils[regIndex].ReSetBit(valIndex);
                    }

                }
                else if (receiveCmd.FunCode == ModbusFunCode.ReadInPutCoils) //读取输入线圈
                {
                    if (!IsInRange(receiveCmd.Address, receiveCmd.DataLength, InputCoils.Length * 8))
                    {
                        return;
                    }
                    List<int> vals = new List<int>();
                    for (int i = 0; i < receiveCmd.DataLength; i += 8)
                    {
                        for (int j = 0; j < 8; j++)
                        {
                            if (i + j >= receiveCmd.DataLength)
                            {
                                break;
                            }
                            var index = receiveCmd.Address + i + j;
                            int valIndex = index % 8;
                            int regIndex = (index - index % 8) / 8;
                            var tempByte = InputCoils[regIndex];
                            vals.Add((tempByte >> valIndex) & 1);
                        }
                    }
                    sendCmd.WriteParams = vals;
                }
                else if (receiveCmd.FunCode == ModbusFunCode.ReadInPutRegisters) //读取输入寄存器
                {
                    if (!IsInRange(receiveCmd.Address, receiveCmd.DataLength, InPutValues.Length))
                    {
                        return;
                    }
                    List<int> vals = new List<int>();
                    for (int i = 0; i < receiveCmd.DataLength; i++)
                    {
                        vals.Add(InPutValues[receiveCmd.Address + i]);
                    }
                    sendCmd.WriteParams = vals;
                }
                else if (receiveCmd.FunCode == ModbusFunCode.ReadHoldRegisters)//读取保持寄存器
                {
                    if (!IsInRange(receiveCmd.Address, receiveCmd.DataLength, HoldValues.Length))
                    {
                        return;
                    }
                    List<int> vals = new List<int>();
                    for (int i = 0; i < receiveCmd.DataLength; i++)
                    {
                        vals.Add(HoldValues[receiveCmd.Address + i]);
                    }
                    sendCmd.WriteParams = vals;
                }
                else if (receiveCmd.FunCode == ModbusFunCode.WriteHoldRegister)//写入保持寄存器
                {
                    List<int> gyvals = receiveCmd.WriteParams;
                    var dataLength = receiveCmd.DataLength;
                    if (!IsInRange(receiveCmd.Address, dataLength, HoldValues.Length) || gyvals == null || gyvals.Count < dataLength)
                    {
                        return;
                    }
                    for (int i = 0; i < dataLength; i++)
                    {
                        // Values are cast to ushort, so values outside 0 to 65535 wrap around.
                        HoldValues[receiveCmd.Address + i] = (ushort)gyvals[i];
                    }
                }
                else if (receiveCmd.FunCode == ModbusFunCode.WriteHoldRegisters)//写入多个保持寄存器
                {
                    List<int> gyvals = receiveCmd.WriteParams;
                    var dataLength = receiveCmd.DataLength;
                    if (!IsInRange(receiveCmd.Address, dataLength, HoldValues.Length) || gyvals == null || gyvals.Count < dataLength)
                    {
                        return;
                    }
                    for (int i = 0; i < dataLength; i++)
                    {
                        HoldValues[receiveCmd.Address + i] = (ushort)gyvals[i];
                    }
                }


                if (realProtocol == ModbusWorkModel.ModbusTcp)
                {
                    // The MBAP header is copied from the request and its length byte is rewritten.
                    // For example, 9 encoded bytes give a length of 7, and the last 2 bytes (the
                    // CRC) are trimmed.
                    var tcpPre = e.ReceivedData.Take(6).ToList();
                    if (sendCmd != null)
                    {
                        var vals = sendCmd.Encoding();
                        tcpPre[5] = (byte)(vals.Count - 2);
                        tcpPre.AddRange(vals.Take(tcpPre[5]));
                        e.Comm.SendBytes(tcpPre);
                    }
                }
                else if (realProtocol == ModbusWorkModel.ModbusRtu)
                {
                    e.Comm.SendBytes(sendCmd.Encoding());
                }
            }
        }

        private static bool IsInRange(int address, int length, int size)
        {
            // The sum is done in long, so a large address plus length cannot overflow and pass the
            // check.
            return address >= 0 && length >= 0 && (long)address + length <= size;
        }

        public override bool Stop()
        {
            // comm is null when Start did not create it (setup threw or the protocol is unknown).
            if (comm != null)
            {
                comm.DataReceived -= Comm_DataReceived;
                comm.Dispose();
            }
            return base.Stop();
        }
    }



    public class ModbusSlaveConfig : ObservableObject
    {
        private int _Port = 502;

        [AutoViewProperty("端口")]
        public int Port
        {
            get => _Port; set
            {
                if (value != _Port)
                {
                    _Port = value; OnPropertyChanged(nameof(Port));
                }
            }
        }

        private int _DeviceAddress;
        /// <summary>
        /// A station number of 0 accepts requests for any station.
        /// </summary>
        [AutoViewProperty("站号", ToolTip = "0表是任意站号")]
        public int DeviceAddress
        {
            get => _DeviceAddress; set
            {
                if (value != _DeviceAddress)
                {
                    _DeviceAddress = value; OnPropertyChanged(nameof(DeviceAddress));
                }
            }
        }

        private ModbusWorkModel _Protocol;
        [AutoViewProperty("协议")]
        public ModbusWorkModel Protocol
        {
            get => _Protocol; set
            {
                if (value != _Protocol)
                {
                    _Protocol = value; OnPropertyChanged(nameof(Protocol));
                }
            }
        }
    }
}
