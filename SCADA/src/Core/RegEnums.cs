namespace SCADA
{
    /// <summary>
    /// 寄存器数据类型,数值为位数
    /// </summary>
    public enum RegDataType
    {
        Bit = 1,
        Byte = 8,
        Word = 16,
        DoubleWord = 32,
    }

    /// <summary>
    /// 地址宽度,数值为每个地址的位数
    /// </summary>
    public enum AddressWidth
    {
        AddressLayoutBit = 1,
        AddressLayoutByte = 8,
        AddressLayoutInt16 = 16,
        AddressLayoutInt32 = 32,
    }

    /// <summary>
    /// 地址进制
    /// </summary>
    public enum AddressType
    {
        DEC,
        OCT,
        HEX,
    }

    /// <summary>
    /// 地址对齐方式
    /// </summary>
    public enum AddressAlignmentType
    {
        /// <summary>
        /// 按16位对齐
        /// </summary>
        HEX,
    }

    public enum TowByteSeq
    {
        BA = 1,
        AB = 2,
    }

    public enum FourByteSeq
    {
        ABCD = 1,
        CDAB = 2,
    }

    public enum OCTByteSeq
    {
        ABCDEFGH = 1,
        EFGHABCD = 2,
    }

    /// <summary>
    /// 报文编码方式
    /// </summary>
    public enum CodeType
    {
        Bin,
        ASCII,
    }

    /// <summary>
    /// 设备运行状态
    /// </summary>
    public enum RunState
    {
        Stop = 0,
        Running = 1,
    }
}

namespace SCADA.Drive
{
    public enum RegKind
    {
        IO = 0,
        Const,
        In,
        Memnory,
        Memory16,
        System,
        Statement,
        Value,
        Fun,
        Bool,
        Hold,
        Holding_Register_residentMemory,
        Input_Resistor_residentMemory,
    }

    public enum RegState
    {
        Good = 1,
        Bad = 2,
        Error,
        Fail,
        Right,
        Stop,
    }

    public enum RegViewType
    {
        Default,
        BCD,
        Boolean,
        Short,
        UShort,
        Int32,
        UInt32,
        Float,
        Long,
        ULong,
        Double,
        String,
        Auto,
        Barcode,
        DEC,
        Int32_HEX,
        StringHEX,
        Ascll,
        Switch02,
        p_String,
        功能使能,
    }

    public enum StringEncoding
    {
        ANSI,
        ASCII,
        ASCII_16,
        GB2312,
        UTF8,
        Unicode,
    }

    public enum StringSeq
    {
        Sequence,
        Reverse,
    }

    public enum DataDirect
    {
        Read,
        Write,
    }

    public enum PluseType
    {
        /// <summary>
        /// 正脉冲
        /// </summary>
        Pulse,
        /// <summary>
        /// 负脉冲
        /// </summary>
        Negative,
    }
}

namespace SCADA.Comm
{
    public enum CommWayState
    {
        Good,
        Bad,
        NotGood,
    }

    public enum CommErrors
    {
        None = 0,
    }
}

namespace SCADA.DataDictionary
{
    public enum DictionaryType
    {
        ValueTable = 0,
        范围表 = 1,
    }

    /// <summary>
    /// 数据字典项
    /// </summary>
    public class DictionaryItem
    {
        public string ID { get; set; }
        public string DictionaryName { get; set; }
        public DictionaryType DictionaryType { get; set; }
        public double? Key { get; set; }
        public string Value { get; set; }
        public double? MinValue { get; set; }
        public double? MaxValue { get; set; }
        public bool IsEnable { get; set; } = true;
        public string Remark { get; set; }
    }
}
