using SCADA.Comm;
using SCADA.Drive.Modbus;
using System.Collections.Generic;
using System.Linq;

namespace SCADA.Drive.Delta
{
    public enum DVPTypes
    {
        AH500,
        AS200,
    }

    /// <summary>
    /// 台达PLC软元件
    /// </summary>
    public enum DVPAddressType
    {
        X,
        Y,
        M,
        S,
        T,
        C,
        D,
        SM,
        SR,
        E,
    }

    /// <summary>
    /// 台达 AH/AS 系列 PLC 经 Modbus TCP 访问: 每个软元件对应一段 Modbus 地址
    /// (X 离散输入 0x6000, Y 线圈 0xA000, M 0x0000, S 0x2000, SM 0x4000; 寄存器 D 0x0000, SR 0xC000,
    /// T 当前值 0xE000, C 当前值 0xF000, E 0xFE00)
    /// </summary>
    public abstract class DVPTcp : ModbusTcp
    {
        private static readonly Dictionary<string, int> ModbusOffsets = new Dictionary<string, int>
        {
            { nameof(DVPAddressType.X), 0x6000 },
            { nameof(DVPAddressType.Y), 0xA000 },
            { nameof(DVPAddressType.M), 0x0000 },
            { nameof(DVPAddressType.S), 0x2000 },
            { nameof(DVPAddressType.SM), 0x4000 },
            { nameof(DVPAddressType.D), 0x0000 },
            { nameof(DVPAddressType.SR), 0xC000 },
            { nameof(DVPAddressType.T), 0xE000 },
            { nameof(DVPAddressType.C), 0xF000 },
            { nameof(DVPAddressType.E), 0xFE00 },
        };

        public DVPTypes DVPType { get; set; }

        protected DVPTcp(IComm comm, int address) : base(comm, address)
        {
            // The Modbus areas (0X..4X) give way to the PLC's own devices.
            RegAreas.Clear();
            foreach (var item in new[]
            {
                new { Type = DVPAddressType.X, Desc = "输入继电器(X)", Bit = true, Max = 8191 },
                new { Type = DVPAddressType.Y, Desc = "输出继电器(Y)", Bit = true, Max = 8191 },
                new { Type = DVPAddressType.M, Desc = "辅助继电器(M)", Bit = true, Max = 8191 },
                new { Type = DVPAddressType.S, Desc = "步进继电器(S)", Bit = true, Max = 2047 },
                new { Type = DVPAddressType.T, Desc = "定时器当前值(T)", Bit = false, Max = 2047 },
                new { Type = DVPAddressType.C, Desc = "计数器当前值(C)", Bit = false, Max = 2047 },
                new { Type = DVPAddressType.D, Desc = "数据寄存器(D)", Bit = false, Max = 65535 },
            })
            {
                RegAreas.Add(new RegArea()
                {
                    AreaName = item.Type.ToString(),
                    RegSample = item.Type + "0~10",
                    AreaDescription = item.Desc,
                    AddressWidth = item.Bit ? AddressWidth.AddressLayoutBit : AddressWidth.AddressLayoutInt16,
                    AddressType = AddressType.DEC,
                    RegDataType = item.Bit ? RegDataType.Bit : RegDataType.Word,
                    FourByteSeq = FourByteSeq.CDAB,
                    OCTByteSeq = OCTByteSeq.EFGHABCD,
                    IsReadOnly = item.Type == DVPAddressType.X,
                    OnceReadCnt = item.Bit ? 1600 : 120,
                    RegRanges = new List<RegRange>() { new RegRange(0, item.Max) },
                });
            }
        }

        protected override ModbusFunCode GetReadFunCode(RegArea area)
        {
            if (area.RegDataType != RegDataType.Bit)
                return ModbusFunCode.ReadHoldRegisters;
            return area.AreaName == nameof(DVPAddressType.X) ? ModbusFunCode.ReadInPutCoils : ModbusFunCode.ReadCoils;
        }

        protected override int GetModbusAddress(RegArea area, int address)
        {
            return ModbusOffsets[area.AreaName] + address;
        }
    }
}
