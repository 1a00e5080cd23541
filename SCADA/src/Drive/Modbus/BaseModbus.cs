using SCADA.Attr;
using SCADA.Comm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace SCADA.Drive.Modbus
{
    /// <summary>
    /// Modbus 主站基类:区域 0X/1X/3X/4X,读写命令相同,由子类负责报文封装
    /// </summary>
    public abstract class BaseModbus : BaseProtocol
    {
        protected BaseModbus() { }

        protected BaseModbus(IComm comm, int address) : base(comm, address)
        {
            RegAreas.AddRange(new[] { "0X", "1X", "3X", "4X" }.Select(ModbusAreas.CreateArea));
        }

        /// <summary>
        /// 发送命令并返回 站号+PDU(不含报文头和校验),无应答或校验错误时为null
        /// </summary>
        protected abstract List<byte> Transfer(BaseModbusCmd cmd, out string error);

        protected override BaseMessage SendCmd(BaseCmd cmd)
        {
            var message = new ModbusMessage(this, cmd.RegArea) { Log = Log };
            List<byte> adu;
            string error;
            lock (Comm)
            {
                adu = Transfer((BaseModbusCmd)cmd, out error);
                if (Comm.MinInterval > 0)
                    System.Threading.Thread.Sleep(Comm.MinInterval);
            }
            if (error != null)
            {
                message.ErrorMsg = error;
                return message;
            }
            message.MessageBody = adu;
            return message;
        }

        /// <summary>
        /// 区域的读功能码
        /// </summary>
        protected virtual ModbusFunCode GetReadFunCode(RegArea area)
        {
            return ModbusAreas.GetReadFunCode(area);
        }

        /// <summary>
        /// 区域内地址对应的Modbus地址
        /// </summary>
        protected virtual int GetModbusAddress(RegArea area, int address)
        {
            return address;
        }

        /// <summary>
        /// 读取地址范围,如 4X0~9;位区域按16位对齐读取
        /// </summary>
        public override Dictionary<string, RegInfo> ReadNReg(string regNameRange)
        {
            var area = GetRegArea(regNameRange.AreaParse());
            var range = regNameRange.RangeParse(area.AddressType);
            var readRange = area.RegDataType == RegDataType.Bit ? range.AddressAlignment(AddressAlignmentType.HEX) : range;
            var cmdName = $"{DeviceID}.{DataDirect.Read}_{regNameRange}";
            var cmd = GetBufferCmd(cmdName);
            if (cmd == null)
            {
                cmd = new ModbusRtuCmd()
                {
                    DeviceAddress = DeviceAddress,
                    FunCode = GetReadFunCode(area),
                    DataDirect = DataDirect.Read,
                    Address = GetModbusAddress(area, readRange.Min),
                    DataLength = readRange.RangeLength,
                    RegArea = area,
                    RegRange = range,
                };
                CmdBuffer[cmdName] = cmd;
            }
            var message = SendCmd(cmd);
            if (!string.IsNullOrEmpty(message.ErrorMsg))
            {
                Log?.Debug($"{DeviceID} {regNameRange} {message.ErrorMsg}");
                return new Dictionary<string, RegInfo>();
            }
            return LoadRegs(range, area, message);
        }

        /// <summary>
        /// 写寄存器:单个值用功能码05/06,多个值用15/16
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            var area = GetRegArea(regName.AreaParse());
            if (area.IsReadOnly)
            {
                return new ExecuteResult<bool>() { IsSucceed = false, ErrorMessage = regName + " 是只读区域" };
            }
            bool isBit = area.RegDataType == RegDataType.Bit;
            ModbusFunCode funCode;
            if (@params.Length == 1)
                funCode = isBit ? ModbusFunCode.WriteCoil : ModbusFunCode.WriteHoldRegister;
            else
                funCode = isBit ? ModbusFunCode.WriteCoils : ModbusFunCode.WriteHoldRegisters;
            var cmd = new ModbusRtuCmd()
            {
                DeviceAddress = DeviceAddress,
                FunCode = funCode,
                DataDirect = DataDirect.Write,
                Address = GetModbusAddress(area, regName.AddrParse(area.AddressType)),
                DataLength = @params.Length,
                WriteParams = @params.ToList(),
                RegArea = area,
            };
            return SendWriteCmd(cmd);
        }
    }

    /// <summary>
    /// Modbus 应答解析,输入为 站号+PDU
    /// </summary>
    public class ModbusMessage : BaseMessage
    {
        public ModbusMessage(BaseDevice device, RegArea regArea) : base(device, regArea)
        {
        }

        public override void Decoding(List<byte> responseMsg)
        {
            if (responseMsg.Count < 3)
            {
                ErrorMsg = "应答长度不足";
                return;
            }
            var funCode = responseMsg[1];
            if ((funCode & 0x80) != 0)
            {
                ErrorMsg = $"设备返回异常码:{responseMsg[2]:X2}";
                return;
            }
            if (funCode > 4)
            {
                return;
            }
            DataBody = responseMsg.Skip(3).Take(responseMsg[2]).ToList();
            if (funCode <= 2)
            {
                foreach (var b in DataBody)
                {
                    for (int j = 0; j < 8; j++)
                        Data.Add((b >> j) & 1);
                }
                return;
            }
            var regs = new List<int>();
            for (int i = 0; i + 1 < DataBody.Count; i += 2)
                regs.Add((DataBody[i] << 8) + DataBody[i + 1]);
            for (int i = 0; i < regs.Count; i++)
            {
                Data.Add(regs[i]);
                Short.Add((short)regs[i]);
                int next = i + 1 < regs.Count ? regs[i + 1] : 0;
                Int32.Add((regs[i] << 16) | next);
                long v64 = 0;
                for (int j = 0; j < 4; j++)
                    v64 = (v64 << 16) | (uint)(i + j < regs.Count ? regs[i + j] : 0);
                Int64.Add(v64);
            }
        }
    }

    /// <summary>
    /// Modbus TCP 主站
    /// </summary>
    [Company("通用协议"), DefaultCommWay(typeof(TcpComm), Port = 502), DisplayName("Modbus TCP"),
     Description("Modbus TCP 主站,区域 0X线圈 1X离散输入 3X输入寄存器 4X保持寄存器,地址从0开始,默认端口502")]
    public class ModbusTcp : BaseModbus
    {
        int _transactionId;

        public ModbusTcp(IComm comm, string address) : this(comm, int.TryParse(address, out int addr) ? addr : 1) { }

        public ModbusTcp(IComm comm, int address) : base(comm, address)
        {
            TargetDevice = "Modbus TCP";
        }

        protected override List<byte> Transfer(BaseModbusCmd cmd, out string error)
        {
            error = null;
            var adu = cmd.GetAdu();
            var id = (ushort)System.Threading.Interlocked.Increment(ref _transactionId);
            var frame = new List<byte> { (byte)(id >> 8), (byte)id, 0x00, 0x00, (byte)(adu.Count >> 8), (byte)adu.Count };
            frame.AddRange(adu);
            var resp = Comm.ReadBytes(frame, new ResponseInfo(ResponseType.LengthAndUnknownLength) { Length = 6, ComputeLengthFromData = data => (data[4] << 8) + data[5] });
            if (resp == null)
            {
                error = "设备无应答";
                return null;
            }
            if (resp[0] != frame[0] || resp[1] != frame[1])
            {
                error = "事务号不匹配";
                return null;
            }
            return resp.Skip(6).ToList();
        }
    }

    /// <summary>
    /// Modbus RTU 主站
    /// </summary>
    [Company("通用协议"), DefaultCommWay(typeof(SerialComm), BaudRate = 9600, DataBits = 8, Parity = System.IO.Ports.Parity.None, StopBits = System.IO.Ports.StopBits.One), DisplayName("Modbus RTU"),
     Description("Modbus RTU 主站,区域 0X线圈 1X离散输入 3X输入寄存器 4X保持寄存器,地址从0开始")]
    public class ModbusRtu : BaseModbus
    {
        public ModbusRtu(IComm comm, string address) : this(comm, int.TryParse(address, out int addr) ? addr : 1) { }

        public ModbusRtu(IComm comm, int address) : base(comm, address)
        {
            TargetDevice = "Modbus RTU";
        }

        protected override List<byte> Transfer(BaseModbusCmd cmd, out string error)
        {
            error = null;
            bool isRead = (int)cmd.FunCode <= 4;
            // Three bytes give the function code and, for reads, the byte count: an exception reply
            // has 2 CRC bytes left, a read reply byteCount + 2, a write reply 5.
            var resp = Comm.ReadBytes(cmd.Encoding(), new ResponseInfo(ResponseType.LengthAndUnknownLength)
            {
                Length = 3,
                ComputeLengthFromData = data => (data[1] & 0x80) != 0 ? 2 : (isRead ? data[2] + 2 : 5)
            });
            if (resp == null)
            {
                error = "设备无应答";
                return null;
            }
            var body = resp.Take(resp.Count - 2).ToList();
            if (BitConverter.ToUInt16(resp.ToArray(), resp.Count - 2) != body.CheckCRC())
            {
                error = "CRC校验错误";
                return null;
            }
            return body;
        }
    }

    /// <summary>
    /// Modbus ASCII 主站
    /// </summary>
    [Company("通用协议"), DefaultCommWay(typeof(SerialComm), BaudRate = 9600, DataBits = 7, Parity = System.IO.Ports.Parity.Even, StopBits = System.IO.Ports.StopBits.One), DisplayName("Modbus ASCII"),
     Description("Modbus ASCII 主站,区域 0X线圈 1X离散输入 3X输入寄存器 4X保持寄存器,地址从0开始")]
    public class ModbusASCII : BaseModbus
    {
        public ModbusASCII(IComm comm, string address) : this(comm, int.TryParse(address, out int addr) ? addr : 1) { }

        public ModbusASCII(IComm comm, int address) : base(comm, address)
        {
            TargetDevice = "Modbus ASCII";
            CodeType = CodeType.ASCII;
        }

        /// <summary>
        /// LRC:字节和的二进制补码
        /// </summary>
        internal static byte Lrc(IEnumerable<byte> bytes)
        {
            return (byte)(-bytes.Sum(t => t) & 0xFF);
        }

        protected override List<byte> Transfer(BaseModbusCmd cmd, out string error)
        {
            error = null;
            var adu = cmd.GetAdu();
            adu.Add(Lrc(adu));
            var text = ":" + string.Concat(adu.Select(t => t.ToString("X2"))) + "\r\n";
            var resp = Comm.ReadBytes(Encoding.ASCII.GetBytes(text).ToList(), new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { 0x0D, 0x0A } });
            if (resp == null)
            {
                error = "设备无应答";
                return null;
            }
            var respText = Encoding.ASCII.GetString(resp.ToArray()).Trim();
            int start = respText.IndexOf(':');
            if (start < 0 || (respText.Length - start - 1) % 2 != 0)
            {
                error = "应答格式错误";
                return null;
            }
            var bytes = new List<byte>();
            for (int i = start + 1; i < respText.Length; i += 2)
                bytes.Add(Convert.ToByte(respText.Substring(i, 2), 16));
            var body = bytes.Take(bytes.Count - 1).ToList();
            if (Lrc(body) != bytes.Last())
            {
                error = "LRC校验错误";
                return null;
            }
            return body;
        }
    }
}
