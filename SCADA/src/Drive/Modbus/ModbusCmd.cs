using System;
using System.Collections.Generic;
using System.Linq;

namespace SCADA.Drive.Modbus
{
    public enum ModbusFunCode
    {
        ReadCoils = 0x01,
        ReadInPutCoils = 0x02,
        ReadHoldRegisters = 0x03,
        ReadInPutRegisters = 0x04,
        WriteCoil = 0x05,
        WriteHoldRegister = 0x06,
        WriteCoils = 0x0F,
        WriteHoldRegisters = 0x10,
    }

    /// <summary>
    /// Modbus 命令基类;PDU 为功能码及其后的数据
    /// </summary>
    public abstract class BaseModbusCmd : BaseCmd
    {
        public ModbusFunCode FunCode { get; set; }

        /// <summary>
        /// 位数据按字节打包,每字节低位在前
        /// </summary>
        protected static List<byte> PackBits(IList<int> bits, int count)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < count; i += 8)
            {
                int b = 0;
                for (int j = 0; j < 8 && i + j < count; j++)
                {
                    if (i + j < bits.Count && bits[i + j] != 0)
                        b |= 1 << j;
                }
                bytes.Add((byte)b);
            }
            return bytes;
        }

        protected static List<int> UnpackBits(IEnumerable<byte> bytes)
        {
            var bits = new List<int>();
            foreach (var b in bytes)
            {
                for (int j = 0; j < 8; j++)
                    bits.Add((b >> j) & 1);
            }
            return bits;
        }

        internal static DataDirect GetDataDirect(ModbusFunCode funCode)
        {
            return (int)funCode <= 4 ? DataDirect.Read : DataDirect.Write;
        }

        /// <summary>
        /// 站号+PDU(不含校验)
        /// </summary>
        public abstract List<byte> GetAdu();

        /// <summary>
        /// RTU 帧:站号+PDU+CRC(低字节在前)
        /// </summary>
        public override List<byte> Encoding()
        {
            var adu = GetAdu();
            adu.AddRange(BitConverter.GetBytes(adu.CheckCRC()));
            return adu;
        }
    }

    /// <summary>
    /// Modbus 请求;可由 RTU 帧解析(从站使用),也可由主站构建
    /// 解析后:读请求 Address/DataLength 为起始地址和数量;写线圈的 WriteParams 为数据字节的各位(低位在前),
    /// 写寄存器的 WriteParams 为寄存器值
    /// </summary>
    public class ModbusRtuCmd : BaseModbusCmd
    {
        public ModbusRtuCmd() { }

        public ModbusRtuCmd(List<byte> frame)
        {
            DeviceAddress = frame[0];
            FunCode = (ModbusFunCode)frame[1];
            DataDirect = GetDataDirect(FunCode);
            Address = (frame[2] << 8) + frame[3];
            RegArea = ModbusAreas.GetArea(FunCode);
            switch (FunCode)
            {
                case ModbusFunCode.ReadCoils:
                case ModbusFunCode.ReadInPutCoils:
                case ModbusFunCode.ReadHoldRegisters:
                case ModbusFunCode.ReadInPutRegisters:
                    DataLength = (frame[4] << 8) + frame[5];
                    break;
                case ModbusFunCode.WriteCoil:
                    DataLength = 1;
                    WriteParams = UnpackBits(frame.Skip(4).Take(2));
                    break;
                case ModbusFunCode.WriteHoldRegister:
                    DataLength = 1;
                    WriteParams = new List<int> { (frame[4] << 8) + frame[5] };
                    break;
                case ModbusFunCode.WriteCoils:
                    DataLength = (frame[4] << 8) + frame[5];
                    WriteParams = UnpackBits(frame.Skip(7).Take(frame[6]));
                    break;
                case ModbusFunCode.WriteHoldRegisters:
                    DataLength = (frame[4] << 8) + frame[5];
                    WriteParams = new List<int>();
                    for (int i = 0; i < frame[6] / 2; i++)
                        WriteParams.Add((frame[7 + i * 2] << 8) + frame[8 + i * 2]);
                    break;
                default:
                    throw new NotSupportedException("不支持的Modbus功能码:" + frame[1]);
            }
        }

        public override List<byte> GetAdu()
        {
            var adu = new List<byte> { (byte)DeviceAddress, (byte)FunCode, (byte)(Address >> 8), (byte)Address };
            var values = WriteParams ?? new List<int>();
            switch (FunCode)
            {
                case ModbusFunCode.WriteCoil:
                    adu.AddRange(new byte[] { (byte)(values.FirstOrDefault() != 0 ? 0xFF : 0x00), 0x00 });
                    break;
                case ModbusFunCode.WriteHoldRegister:
                    adu.AddRange(new[] { (byte)(values.FirstOrDefault() >> 8), (byte)values.FirstOrDefault() });
                    break;
                case ModbusFunCode.WriteCoils:
                    {
                        var bytes = PackBits(values, DataLength);
                        adu.AddRange(new[] { (byte)(DataLength >> 8), (byte)DataLength, (byte)bytes.Count });
                        adu.AddRange(bytes);
                    }
                    break;
                case ModbusFunCode.WriteHoldRegisters:
                    adu.AddRange(new[] { (byte)(DataLength >> 8), (byte)DataLength, (byte)(DataLength * 2) });
                    foreach (var v in values.Take(DataLength))
                        adu.AddRange(new[] { (byte)(v >> 8), (byte)v });
                    break;
                default:
                    adu.AddRange(new[] { (byte)(DataLength >> 8), (byte)DataLength });
                    break;
            }
            return adu;
        }
    }

    /// <summary>
    /// Modbus 应答(从站使用):读应答的 WriteParams 为位或寄存器值;写应答回显地址与数量(单个写回显 WriteParams 首项)
    /// </summary>
    public class ModbusResponseCmd : BaseModbusCmd
    {
        public override List<byte> GetAdu()
        {
            var adu = new List<byte> { (byte)DeviceAddress, (byte)FunCode };
            var values = WriteParams ?? new List<int>();
            switch (FunCode)
            {
                case ModbusFunCode.ReadCoils:
                case ModbusFunCode.ReadInPutCoils:
                    {
                        var bytes = PackBits(values, DataLength);
                        adu.Add((byte)bytes.Count);
                        adu.AddRange(bytes);
                    }
                    break;
                case ModbusFunCode.ReadHoldRegisters:
                case ModbusFunCode.ReadInPutRegisters:
                    adu.Add((byte)(values.Count * 2));
                    foreach (var v in values)
                        adu.AddRange(new[] { (byte)(v >> 8), (byte)v });
                    break;
                case ModbusFunCode.WriteCoil:
                    adu.AddRange(new[] { (byte)(Address >> 8), (byte)Address, (byte)(values.FirstOrDefault() != 0 ? 0xFF : 0x00), (byte)0x00 });
                    break;
                case ModbusFunCode.WriteHoldRegister:
                    adu.AddRange(new[] { (byte)(Address >> 8), (byte)Address, (byte)(values.FirstOrDefault() >> 8), (byte)values.FirstOrDefault() });
                    break;
                default:
                    adu.AddRange(new[] { (byte)(Address >> 8), (byte)Address, (byte)(DataLength >> 8), (byte)DataLength });
                    break;
            }
            return adu;
        }
    }

    /// <summary>
    /// Modbus 区域:0X 线圈,1X 离散输入,3X 输入寄存器,4X 保持寄存器;地址为协议地址(从0开始)
    /// </summary>
    public static class ModbusAreas
    {
        public static RegArea Coils { get; } = CreateArea("0X");

        public static RegArea Inputs { get; } = CreateArea("1X");

        public static RegArea InputRegisters { get; } = CreateArea("3X");

        public static RegArea HoldRegisters { get; } = CreateArea("4X");

        /// <summary>
        /// 每个设备使用自己的区域实例
        /// </summary>
        internal static RegArea CreateArea(string areaName)
        {
            switch (areaName)
            {
                case "0X":
                    return new RegArea { AreaName = "0X", RegSample = "0X0~0X15", AreaDescription = "线圈(读写)", RegDataType = RegDataType.Bit, AddressWidth = AddressWidth.AddressLayoutBit, OnceReadCnt = 1600, RegRanges = new List<RegRange> { new RegRange(0, 65535) } };
                case "1X":
                    return new RegArea { AreaName = "1X", RegSample = "1X0~1X15", AreaDescription = "离散输入(只读)", RegDataType = RegDataType.Bit, AddressWidth = AddressWidth.AddressLayoutBit, OnceReadCnt = 1600, IsReadOnly = true, RegRanges = new List<RegRange> { new RegRange(0, 65535) } };
                case "3X":
                    return new RegArea { AreaName = "3X", RegSample = "3X0~3X10", AreaDescription = "输入寄存器(只读)", RegDataType = RegDataType.Word, AddressWidth = AddressWidth.AddressLayoutInt16, OnceReadCnt = 120, IsReadOnly = true, RegRanges = new List<RegRange> { new RegRange(0, 65535) } };
                default:
                    return new RegArea { AreaName = "4X", RegSample = "4X0~4X10", AreaDescription = "保持寄存器(读写)", RegDataType = RegDataType.Word, AddressWidth = AddressWidth.AddressLayoutInt16, OnceReadCnt = 120, RegRanges = new List<RegRange> { new RegRange(0, 65535) } };
            }
        }

        internal static RegArea GetArea(ModbusFunCode funCode)
        {
            switch (funCode)
            {
                case ModbusFunCode.ReadCoils:
                case ModbusFunCode.WriteCoil:
                case ModbusFunCode.WriteCoils:
                    return Coils;
                case ModbusFunCode.ReadInPutCoils:
                    return Inputs;
                case ModbusFunCode.ReadInPutRegisters:
                    return InputRegisters;
                default:
                    return HoldRegisters;
            }
        }

        internal static ModbusFunCode GetReadFunCode(RegArea area)
        {
            switch (area.AreaName)
            {
                case "0X":
                    return ModbusFunCode.ReadCoils;
                case "1X":
                    return ModbusFunCode.ReadInPutCoils;
                case "3X":
                    return ModbusFunCode.ReadInPutRegisters;
                default:
                    return ModbusFunCode.ReadHoldRegisters;
            }
        }
    }
}
