/*
 * Defines PLC drivers over TCP that build on a parent driver class. The first class sets its
 * device label and type and adds one bit area and two word areas. The word areas read 32-bit
 * values in CDAB order and 64-bit values in EFGHABCD order. The second class inherits all of this
 * and changes only the label.
 */
using System.Collections.Generic;
using System.ComponentModel;
using SCADA.Attr;
using SCADA.Comm;

namespace SCADA.Drive.Delta
{
    //已测试通过          
    [Company("台达(Delta)")]
    [DisplayName("台达AH500 CPU(TCP)")]
    [Description("此协议 支持台达 AH5xx CPU通信,默认端口 502")]
    [DefaultCommWay(typeof(TcpComm), IPAddress = "192.168.1.5", Port = 502)]
    public class AH500 : DVPTcp
    {
        /// <summary>
        /// The parent constructor runs first; the label and type are then overwritten, and three
        /// areas are appended to RegAreas.
        /// </summary>
        public AH500(IComm comm, int address) : base(comm, address)
        {
            TargetDevice = "Delta AH500 PLC";
            DVPType = DVPTypes.AH500;
            // Bit area with addresses 0 to 255.
            this.RegAreas.Add(new RegArea()
            {
                AreaName = DVPAddressType.SM.ToString(),
                RegSample = "SM0~10",
                AreaDescription = "系统继电器(SM)",
                AddressWidth = AddressWidth.AddressLayoutBit,
                AddressType = AddressType.DEC,
                RegDataType = RegDataType.Bit,
                RegRanges = new List<RegRange>()
                {
                    new RegRange(0,255)
                },
            });
            // Word area with addresses 0 to 255; the next area uses the same byte orders and
            // range.
            this.RegAreas.Add(new RegArea()
            {
                AreaName = DVPAddressType.SR.ToString(),
                RegSample = "SR0~10",
                AreaDescription = "系统寄存器(SR)",
                AddressWidth = AddressWidth.AddressLayoutInt16,
                AddressType = AddressType.DEC,
                RegDataType = RegDataType.Word,
                FourByteSeq = FourByteSeq.CDAB,
                OCTByteSeq = OCTByteSeq.EFGHABCD,
                RegRanges = new List<RegRange>()
                {
                    new RegRange(0,255)
                },
            });
            this.RegAreas.Add(new RegArea()
            {
                AreaName = DVPAddressType.E.ToString(),
                RegSample = "E0~10",
                AreaDescription = "报警寄存器(E)",
                AddressWidth = AddressWidth.AddressLayoutInt16,
                AddressType = AddressType.DEC,
                RegDataType = RegDataType.Word,
                FourByteSeq = FourByteSeq.CDAB,
                OCTByteSeq = OCTByteSeq.EFGHABCD,
                RegRanges = new List<RegRange>()
                {
                    new RegRange(0,255)
                },
            });
        }

        /// <summary>
        /// int.Parse throws FormatException on non-numeric address text.
        /// </summary>
        public AH500(IComm comm, string address) : this(comm, int.Parse(address))
        {
        }
    }
    //已测试通过   
    [Company("台达(Delta)")]
    [DisplayName("台达AS CPU(TCP)")]
    [Description("此协议 支持台达 ASxxx CPU通信,默认端口 502")]
    [DefaultCommWay(typeof(TcpComm), IPAddress = "192.168.1.5", Port = 502)]
    public class AS200 : AH500
    {
        /// <summary>
        /// Keeps every area added by the parent constructor; DVPType is set to the same value the
        /// parent already assigns.
        /// </summary>
        public AS200(IComm comm, int address) : base(comm, address)
        {
            TargetDevice = "Delta AS200 PLC";
            DVPType = DVPTypes.AH500;
        }

        public AS200(IComm comm, string address) : this(comm, int.Parse(address))
        {
        }
    }
}
