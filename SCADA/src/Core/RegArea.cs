using System.Collections.Generic;

namespace SCADA
{
    /// <summary>
    /// 寄存器区域
    /// </summary>
    public class RegArea
    {
        /// <summary>
        /// 区域名称,如 D、M、VW
        /// </summary>
        public string AreaName { get; set; }

        /// <summary>
        /// 区域描述
        /// </summary>
        public string AreaDescription { get; set; }

        /// <summary>
        /// 寄存器示例
        /// </summary>
        public string RegSample { get; set; }

        public RegDataType RegDataType { get; set; } = RegDataType.Word;

        public AddressWidth AddressWidth { get; set; } = AddressWidth.AddressLayoutInt16;

        public AddressType AddressType { get; set; } = AddressType.DEC;

        /// <summary>
        /// 单次最多读取的地址数
        /// </summary>
        public int OnceReadCnt { get; set; } = 120;

        public List<RegRange> RegRanges { get; set; } = new List<RegRange>();

        RegArea _parentRegArea;

        /// <summary>
        /// 实际读取的区域,未设置时为自身
        /// </summary>
        public RegArea ParentRegArea
        {
            get => _parentRegArea ?? this;
            set => _parentRegArea = value;
        }

        public TowByteSeq TowByteSeq { get; set; } = TowByteSeq.AB;

        public FourByteSeq FourByteSeq { get; set; } = FourByteSeq.ABCD;

        public OCTByteSeq OCTByteSeq { get; set; } = OCTByteSeq.ABCDEFGH;

        public TowByteSeq ASCIITowByteSeq { get; set; } = TowByteSeq.AB;

        public SCADA.Drive.StringSeq StringSeq { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// 不对应实际地址的位变量区域
        /// </summary>
        public static RegArea BitArea { get; } = new RegArea()
        {
            AreaName = "Bit",
            AreaDescription = "位变量",
            RegDataType = RegDataType.Bit,
            AddressWidth = AddressWidth.AddressLayoutBit,
        };

        /// <summary>
        /// 不对应实际地址的数值变量区域
        /// </summary>
        public static RegArea ValueArea { get; } = new RegArea()
        {
            AreaName = "Value",
            AreaDescription = "数值变量",
            RegDataType = RegDataType.DoubleWord,
            AddressWidth = AddressWidth.AddressLayoutInt32,
        };

        public override string ToString()
        {
            return AreaName;
        }
    }

    /// <summary>
    /// 地址范围(包含两端)
    /// </summary>
    public class RegRange
    {
        public RegRange() { }

        public RegRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int Min { get; set; }

        public int Max { get; set; }

        public int RangeLength => Max - Min + 1;

        /// <summary>
        /// 把范围扩展到对齐边界,HEX 按16个地址对齐
        /// </summary>
        public RegRange AddressAlignment(AddressAlignmentType alignmentType)
        {
            int unit = 16;
            return new RegRange(Min - Min % unit, Max - Max % unit + unit - 1);
        }

        public override string ToString()
        {
            return $"{Min}~{Max}";
        }
    }
}
