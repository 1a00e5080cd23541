using SCADA.Attr;
using SCADA.Comm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SCADA.Drive.Siemens.S7Comm
{
    /// <summary>
    /// 西门子S7-200 SMART(S7comm over ISO-on-TCP)
    /// 区域:I/Q/M/V 位,IB/QB/MB/VB 字节,IW/QW/MW/VW 字,ID/QD/MD/VD 双字;V 区即 DB1。
    /// 字和双字按字节地址编址,读取时通过对应字节区域(父区域)读取。
    /// </summary>
    [Company("西门子(Siemens)"), DefaultCommWay(typeof(TcpComm), IPAddress = "192.168.2.1", Port = 102), DisplayName("西门子S7-200 SMART"),
     Description("此协议支持西门子S7-200 SMART 系列PLC 以太网默认端口102")]
    public class S7_200Smart : BaseProtocol
    {
        /// <summary>
        /// 协商的PDU长度
        /// </summary>
        public int PDUSize { get; set; } = 240;

        public S7_200Smart(IComm commWay, string address) : this(commWay, 1) { }

        public S7_200Smart(IComm commWay, int address) : base(commWay, address)
        {
            TargetDevice = "S7-200 SMART";
            CodeType = CodeType.Bin;
            foreach (var name in new[] { "I", "Q", "M", "V" })
            {
                var byteArea = new RegArea()
                {
                    AreaName = name + "B",
                    RegSample = $"{name}B0~10",
                    AreaDescription = $"{name}寄存器字节",
                    AddressType = AddressType.DEC,
                    TowByteSeq = TowByteSeq.AB,
                    FourByteSeq = FourByteSeq.ABCD,
                    OCTByteSeq = OCTByteSeq.ABCDEFGH,
                    AddressWidth = AddressWidth.AddressLayoutByte,
                    RegDataType = RegDataType.Byte,
                    OnceReadCnt = PDUSize - 18,
                    RegRanges = new List<RegRange> { new RegRange(0, name == "V" ? 10239 : 255) }
                };
                RegAreas.Add(new RegArea()
                {
                    AreaName = name,
                    RegSample = $"{name}0.0~{name}1.7",
                    AreaDescription = $"{name}寄存器位",
                    AddressType = AddressType.DEC,
                    AddressWidth = AddressWidth.AddressLayoutBit,
                    RegDataType = RegDataType.Bit,
                    OnceReadCnt = 1024,
                    ParentRegArea = byteArea,
                    RegRanges = new List<RegRange> { new RegRange(0, byteArea.RegRanges[0].Max * 8 + 7) }
                });
                RegAreas.Add(byteArea);
                RegAreas.Add(new RegArea()
                {
                    AreaName = name + "W",
                    RegSample = $"{name}W0~10",
                    AreaDescription = $"{name}寄存器字",
                    AddressType = AddressType.DEC,
                    FourByteSeq = FourByteSeq.ABCD,
                    OCTByteSeq = OCTByteSeq.ABCDEFGH,
                    AddressWidth = AddressWidth.AddressLayoutInt16,
                    RegDataType = RegDataType.Word,
                    OnceReadCnt = PDUSize - 20,
                    ParentRegArea = byteArea,
                    RegRanges = new List<RegRange> { new RegRange(0, byteArea.RegRanges[0].Max - 1) }
                });
                RegAreas.Add(new RegArea()
                {
                    AreaName = name + "D",
                    RegSample = $"{name}D0~10",
                    AreaDescription = $"{name}寄存器双字",
                    AddressType = AddressType.DEC,
                    OCTByteSeq = OCTByteSeq.ABCDEFGH,
                    AddressWidth = AddressWidth.AddressLayoutInt32,
                    RegDataType = RegDataType.DoubleWord,
                    OnceReadCnt = PDUSize - 22,
                    ParentRegArea = byteArea,
                    RegRanges = new List<RegRange> { new RegRange(0, byteArea.RegRanges[0].Max - 3) }
                });
            }
        }

        /// <summary>
        /// 应答按TPKT头第3、4字节给出的总长度分帧
        /// </summary>
        protected ResponseInfo TpktResponseInfo => new ResponseInfo(ResponseType.LengthAndUnknownLength) { Length = 4, ComputeLengthFromData = (data) => (data[2] << 8) + data[3] - 4 };

        protected RegRange GetRegRange(string regName, AddressType addressType)
        {
            return regName.RangeParse(addressType);
        }

        internal S7CommCmd CreateCmd(RegArea regArea, int address, int dbNo, DataDirect dataDirect, int length)
        {
            return new S7CommCmd()
            {
                DeviceAddress = DeviceAddress,
                RegArea = regArea,
                Address = address,
                DBNo = regArea.AreaName.StartsWith("V") ? 1 : dbNo,
                DataDirect = dataDirect,
                DataLength = length
            };
        }

        protected override BaseMessage SendCmd(BaseCmd cmd)
        {
            var message = new S7CommMessage(this, cmd.RegArea) { Log = Log };
            lock (Comm)
            {
                message.MessageBody = Comm.ReadBytes(cmd.Encoding(), TpktResponseInfo);
                if (Comm.MinInterval > 0)
                    System.Threading.Thread.Sleep(Comm.MinInterval);
            }
            return message;
        }

        /// <summary>
        /// COTP 连接请求,收到连接确认(CC)后设备为已连接
        /// </summary>
        protected bool Handshake(List<byte> localTsap, List<byte> remoteTsap)
        {
            if (Comm == null || Comm.ConnectState != ConnectStates.Connected)
                return false;
            var msg = new List<byte> { 0x03, 0x00, 0x00, 0x16, 0x11, 0xE0, 0x00, 0x00, 0x00, 0x01, 0x00, 0xC0, 0x01, 0x0A, 0xC1, 0x02 };
            msg.AddRange(localTsap);
            msg.AddRange(new byte[] { 0xC2, 0x02 });
            msg.AddRange(remoteTsap);
            lock (Comm)
            {
                var result = Comm.ReadBytes(msg, TpktResponseInfo);
                // Byte 5 is the COTP PDU type; 0xD0 is the connect confirm.
                if (result?.Count > 5 && result[5] == 0xD0)
                {
                    ConnectState = ConnectStates.Connected;
                    return true;
                }
            }
            ScadaExtersion.PrintDebugLine(GetType().Name + " " + Comm?.CommInfo + " " + DeviceID + " COTP连接失败");
            return false;
        }

        protected override bool Handshake()
        {
            return Handshake(new List<byte>() { 0x10, 0x00 }, new List<byte>() { 0x03, 0x00 });
        }

        /// <summary>
        /// COTP连接并协商PDU长度
        /// </summary>
        protected override bool SetupComm()
        {
            if (ConnectState == ConnectStates.Connected)
            {
                return true;
            }
            if (!Handshake())
                return false;
            var parameter = new List<byte> { 0xF0, 0x00, 0x00, 0x01, 0x00, 0x01, 0x03, 0xC0 };
            var msg = S7CommCmd.Pack(parameter, new List<byte>());
            lock (Comm)
            {
                var result = Comm.ReadBytes(msg, TpktResponseInfo);
                if (result?.Count > 26 && result[5] == 0xf0)
                {
                    PDUSize = (result[25] << 8) + result[26];
                    return true;
                }
            }
            ConnectState = ConnectStates.UnConnected;
            return false;
        }

        /// <summary>
        /// 读取一个地址范围,如 IB0~3、VW0~10、M0.0~M1.7
        /// </summary>
        public override Dictionary<string, RegInfo> ReadNReg(string regNameRange)
        {
            var regs = new Dictionary<string, RegInfo>();
            if (!SetupComm())
                return regs;
            var cmdName = $"{DeviceID}.{DataDirect.Read}_{regNameRange}";
            var cmd = GetBufferCmd(cmdName);
            if (cmd == null)
            {
                var regArea = GetRegArea(regNameRange.AreaParse());
                if (regArea.RegDataType == RegDataType.Bit)
                {
                    var bitRange = regNameRange.S7BitRegRangeParse();
                    var range = new RegRange(bitRange.StartAddr, bitRange.EndAddr);
                    var alignRange = range.AddressAlignment(AddressAlignmentType.HEX);
                    cmd = CreateCmd(regArea, alignRange.Min / 8, 0, DataDirect.Read, alignRange.RangeLength / 8);
                    cmd.RegRange = range;
                }
                else
                {
                    var range = GetRegRange(regNameRange, regArea.AddressType);
                    // Words and double words cover their full width past the last start address.
                    cmd = CreateCmd(regArea, range.Min, 0, DataDirect.Read, range.RangeLength - 1 + (int)regArea.AddressWidth / 8);
                    cmd.RegRange = range;
                }
                CmdBuffer[cmdName] = cmd;
            }
            var message = SendCmd(cmd);
            if (message.ErrorMsg != null)
                return regs;
            var data = message.DataBody.ToArray();
            if (cmd.RegArea.RegDataType == RegDataType.Bit)
            {
                int startBit = cmd.Address * 8;
                for (int i = 0; i < data.Length; i++)
                {
                    for (int bit = 0; bit < 8; bit++)
                    {
                        var addr = startBit + i * 8 + bit;
                        if (addr >= cmd.RegRange.Min && addr <= cmd.RegRange.Max)
                        {
                            var regName = $"{cmd.RegArea.AreaName}{addr / 8}.{bit}";
                            regs[regName] = new RegInfo(this, regName, cmd.RegArea, addr) { Value = (data[i] >> bit) & 1 };
                        }
                    }
                }
            }
            else
            {
                byte[] retBytes = data.Concat(new byte[7]).ToArray();
                int width = (int)cmd.RegArea.AddressWidth / 8;
                for (int i = 0; i < cmd.RegRange.RangeLength && i < data.Length; i++)
                {
                    int value = 0;
                    for (int j = 0; j < width; j++)
                        value = (value << 8) + retBytes[i + j];
                    var regName = RegNameFormat(cmd.RegArea, cmd.RegRange.Min + i);
                    regs[regName] = new RegInfo(this, regName, cmd.RegArea, cmd.RegRange.Min + i)
                    {
                        Value = value,
                        Short = BitConverter.ToInt16(retBytes.Skip(i).Take(2).Reverse().ToArray(), 0),
                        Int32 = BitConverter.ToInt32(retBytes.Skip(i).Take(4).Reverse().ToArray(), 0),
                        Int64 = BitConverter.ToInt64(retBytes.Skip(i).Take(8).Reverse().ToArray(), 0)
                    };
                }
            }
            return regs;
        }

        /// <summary>
        /// 位区域按 字节.位 命名并以字节区域为父寄存器;字和双字按偶数字节地址展开并以字节为父寄存器
        /// </summary>
        internal override Dictionary<string, RegInfo> GetRegistersByRangeName(string regNameRange)
        {
            var regs = new Dictionary<string, RegInfo>();
            if (string.IsNullOrEmpty(regNameRange))
                return regs;
            regNameRange = regNameRange.ToUpper();
            var regArea = GetRegArea(regNameRange.AreaParse());
            if (regArea.RegDataType == RegDataType.Bit)
            {
                var range = regNameRange.S7BitRegRangeParse();
                for (int addr = range.StartAddr; addr <= range.EndAddr; addr++)
                {
                    var regName = $"{regArea.AreaName}{addr / 8}.{addr % 8}";
                    regs[regName] = new RegInfo(this, regName, regArea, addr)
                    {
                        ParentReg = new RegInfo(this, RegNameFormat(regArea.ParentRegArea, addr / 8), regArea.ParentRegArea, addr / 8)
                    };
                }
            }
            else if (regArea.ParentRegArea != regArea)
            {
                var range = GetRegRange(regNameRange, regArea.AddressType);
                int typeLen = (int)regArea.RegDataType / 8;
                int min = range.Min + range.Min % 2;
                int max = range.Max - range.Max % 2;
                for (var addr = min; addr <= max; addr += typeLen)
                {
                    var regName = RegNameFormat(regArea, addr);
                    var reg = new RegInfo(this, regName, regArea, addr);
                    reg.ParentReg = new RegInfo(this, RegNameFormat(regArea.ParentRegArea, addr), regArea.ParentRegArea, addr) { Comment = reg.Comment };
                    regs[regName] = reg;
                }
            }
            else
            {
                return base.GetRegistersByRangeName(regNameRange);
            }
            return regs;
        }

        /// <summary>
        /// 写寄存器:位区域写一位,字节区域每个参数一个字节,字和双字按大端拆成字节
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            if (!SetupComm())
                return false;
            var regArea = GetRegArea(regName.AreaParse());
            int addr;
            var bytes = new List<int>();
            if (regArea.RegDataType == RegDataType.Bit)
            {
                addr = regName.S7BitRegParse().StartAddress;
                bytes.Add(@params.FirstOrDefault());
            }
            else
            {
                addr = TagExtersion.AddrParse(regName, regArea.AddressType);
                int width = (int)regArea.AddressWidth / 8;
                foreach (var p in @params)
                {
                    for (int j = width - 1; j >= 0; j--)
                        bytes.Add((p >> (8 * j)) & 0xFF);
                }
            }
            var cmd = CreateCmd(regArea, addr, 0, DataDirect.Write, bytes.Count);
            cmd.WriteParams = bytes;
            return SendWriteCmd(cmd);
        }
    }
}
