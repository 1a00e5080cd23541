/*
 * Maps the HMI area prefixes LB, LW and RW to register-area settings, and converts an address
 * within an area into the address sent to the device. LW and RW carry identical word-area
 * settings, so they differ only in the offset GetHMIAddress adds for RW.
 */
using System.Collections.Generic;

namespace SCADA.Drive.WEINVIEW
{
    internal class WeiNViewAddress
    {
        /// <summary>
        /// Keyed by prefix, so a lookup with any other prefix finds no entry. OnceReadCnt is 800
        /// for the bit area and 100 for each word area, and every area spans 0 to 65535.
        /// </summary>
        internal static Dictionary<string, RegArea> HMIAreaMap = new Dictionary<string, RegArea>
        {
            {
                "LB",
                new RegArea
                {
                    AreaName = "C",
                    AreaDescription = "01 Read Coils (0x)",
                    AddressWidth = AddressWidth.AddressLayoutBit,
                    RegDataType = RegDataType.Bit,
                    OnceReadCnt = 800,
                    RegRanges = new List<RegRange>
                    {
                        new RegRange(0, 65535)
                    }
                }
            },
            {
                "LW",
                new RegArea
                {
                    AreaName = "HR",
                    AreaDescription = "",
                    AddressWidth = AddressWidth.AddressLayoutInt16,
                    RegDataType = RegDataType.Word,
                    TowByteSeq = TowByteSeq.AB,
                    FourByteSeq = FourByteSeq.CDAB,
                    OCTByteSeq = OCTByteSeq.ABCDEFGH,
                    OnceReadCnt = 100,
                    RegRanges = new List<RegRange>
                    {
                        new RegRange(0, 65535)
                    }
                }
            },
            {
                "RW",
                new RegArea
                {
                    AreaName = "HR",
                    AreaDescription = "",
                    AddressWidth = AddressWidth.AddressLayoutInt16,
                    RegDataType = RegDataType.Word,
                    TowByteSeq = TowByteSeq.AB,
                    FourByteSeq = FourByteSeq.CDAB,
                    OCTByteSeq = OCTByteSeq.ABCDEFGH,
                    OnceReadCnt = 100,
                    RegRanges = new List<RegRange>
                    {
                        new RegRange(0, 65535)
                    }
                }
            },
        };

        /// <summary>
        /// Only RW is shifted: RW 5 becomes 10004, while LW 5 and LB 5 stay 5. The match is
        /// case-sensitive, so "rw" is not shifted, and no range check is made, so RW 65535 returns
        /// 75534.
        /// </summary>
        internal static int GetHMIAddress(string areaName, int address)
        {
            if (areaName == "RW")
            {
                return address + 9999;
            }
            return address;
        }
    }
}
