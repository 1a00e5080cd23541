using SCADA.Comm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCADA.Drive.Omron
{
    /// <summary>
    /// 欧姆龙存储区 (FINS word-area code minus 0x80; OmronCmd adds 0x80 for word access)
    /// </summary>
    public enum OmronAddress
    {
        D = 0x02,
        T = 0x09,
        C = 0x09,
        E = 0x20,
        CIO = 0x30,
        W = 0x31,
        H = 0x32,
        A = 0x33,
    }

    /// <summary>
    /// 欧姆龙PLC基类: 存储区, 读写命令的组织; 命令的编码和报文的解析由具体协议(CModelCmd/CModelMessage)完成
    /// </summary>
    public abstract class BaseOmron : BaseProtocol
    {
        protected BaseOmron(IComm comm, int address) : base(comm, address)
        {
            foreach (var area in new[]
            {
                new { Name = OmronAddress.CIO, Desc = "输入输出继电器(CIO)", Bit = true },
                new { Name = OmronAddress.W, Desc = "工作区(W)", Bit = true },
                new { Name = OmronAddress.H, Desc = "保持继电器(H)", Bit = true },
                new { Name = OmronAddress.A, Desc = "辅助继电器(A)", Bit = true },
                new { Name = OmronAddress.D, Desc = "数据存储区(D)", Bit = false },
                new { Name = OmronAddress.T, Desc = "定时器当前值(T)", Bit = false },
                new { Name = OmronAddress.C, Desc = "计数器当前值(C)", Bit = false },
                new { Name = OmronAddress.E, Desc = "扩展数据存储区(E)", Bit = false },
            })
            {
                RegAreas.Add(new RegArea()
                {
                    AreaName = area.Name.ToString(),
                    RegSample = area.Name + "0~10",
                    AreaDescription = area.Desc,
                    AddressWidth = AddressWidth.AddressLayoutInt16,
                    AddressType = AddressType.DEC,
                    RegDataType = RegDataType.Word,
                    FourByteSeq = FourByteSeq.CDAB,
                    OCTByteSeq = OCTByteSeq.EFGHABCD,
                    RegRanges = new List<RegRange>() { new RegRange(0, 32767) },
                });
                if (area.Bit)
                {
                    // The bit view of the same memory: names such as CIO0.01, addressed as
                    // word * 16 + bit.
                    RegAreas.Add(new RegArea()
                    {
                        AreaName = area.Name.ToString(),
                        RegSample = area.Name + "0.00~0.15",
                        AreaDescription = area.Desc + "位",
                        AddressWidth = AddressWidth.AddressLayoutBit,
                        AddressType = AddressType.DEC,
                        RegDataType = RegDataType.Bit,
                        RegRanges = new List<RegRange>() { new RegRange(0, 32767 * 16 + 15) },
                    });
                }
            }
        }

        internal abstract BaseCmd CreateCmd(RegArea regArea, DataDirect dataDirect = DataDirect.Read);

        /// <summary>
        /// Bit addresses (a '.' in the name) give the bit index word * 16 + bit; others the word.
        /// </summary>
        private static int OmronAddrParse(string regName, RegArea area)
        {
            return area.RegDataType == RegDataType.Bit ? regName.OmronBitRegParse().StartAddress : regName.AddrParse(area.AddressType);
        }

        /// <summary>
        /// 读取一段连续的寄存器, 例如 D100~D109 或 CIO0.00~CIO1.15
        /// </summary>
        public override Dictionary<string, RegInfo> ReadNReg(string regNameRange)
        {
            var area = GetRegArea(regNameRange.Split('~')[0]);
            var range = area.RegDataType == RegDataType.Bit ? regNameRange.OmronBitRegRangeParse() : regNameRange.RangeParse(area.AddressType);
            var cmd = CreateCmd(area);
            cmd.RegRange = range;
            if (area.RegDataType == RegDataType.Bit)
            {
                // Bits are read as the whole words that hold them.
                cmd.Address = range.Min / 16;
                cmd.DataLength = range.Max / 16 - range.Min / 16 + 1;
            }
            else
            {
                cmd.Address = range.Min;
                cmd.DataLength = range.RangeLength;
            }
            var message = SendCmd(cmd);
            if (!string.IsNullOrEmpty(message.ErrorMsg))
            {
                Log?.Error($"{regNameRange} 读取失败: {message.ErrorMsg}");
            }
            return LoadRegs(range, area, message);
        }

        /// <summary>
        /// 写寄存器, 从 regName 开始连续写入 @params
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            var area = GetRegArea(regName);
            if (area.IsReadOnly)
            {
                return new ExecuteResult<bool>() { IsSucceed = false, ErrorMessage = area.AreaName + "区,不支持写入" };
            }
            var cmd = CreateCmd(area, DataDirect.Write);
            cmd.Address = OmronAddrParse(regName, area);
            cmd.DataLength = @params.Length;
            cmd.WriteParams = @params.ToList();
            return SendWriteCmd(cmd);
        }

        protected override ExecuteResult<bool> WriteBit(string regName, bool value)
        {
            return WriteReg(regName, value ? 1 : 0);
        }
    }
}
