/*
 * Parses Omron bit addresses written as word.bit, such as CIO10.3, into linear bit numbers.
 * OmronBitRegParse takes the first word.bit match in the text and turns it into word times 16 plus
 * bit. OmronBitRegRangeParse applies that to the first and last matches in a name to give a start
 * and end. Text with no match raises an exception.
 */
using System;
using System.Text.RegularExpressions;

namespace SCADA.Drive.Omron
{

    internal class OmronBitReg
    {
        public OmronBitReg(int ByteAddr, int BitAddr)
        {
            this.ByteAddr = ByteAddr;
            this.BitAddr = BitAddr;
        }
        public int ByteAddr { get; set; }
        public int BitAddr { get; set; }

        /// <summary>
        /// Word 10, bit 3 gives 10 * 16 + 3 = 163.
        /// </summary>
        public int StartAddress { get { return ByteAddr * 16 + BitAddr; } }
    }

    internal class OmronBitRegRange
    {
        public OmronBitReg StartReg { get; set; }
        public OmronBitReg EndReg { get; set; }
        public OmronBitRegRange(OmronBitReg StartReg, OmronBitReg EndReg)
        {
            this.StartReg = StartReg;
            this.EndReg = EndReg;
        }
    }

    static class OmronTagExtersion
    {

        /// <summary>
        /// The bit part takes 0 to 15, with 00 to 09 also allowed; for 5.17 the match stops at 5.1.
        /// </summary>
        private static string bitAddrParrent = @"\d{1,}\.(0[0-9]|1[0-5]|[0-9])";

        internal static OmronBitReg OmronBitRegParse(this string regAddr)
        {
            string match = Regex.Match(regAddr, bitAddrParrent).Value;
            if (match != null && match.Length > 0)
            {
                var byteAddr = Regex.Match(match, @"^\d{1,}").Value;
                // The bit is the text after the dot up to the end of the match, and an empty
                // result counts as bit 0.
                var bitAddr = Regex.Match(match, @"(?<=\.)(\d{0,1}|0[0-9]|1[0-5])$").Value;
                return new OmronBitReg(int.Parse(byteAddr), bitAddr.Length == 0 ? 0 : int.Parse(bitAddr));
            }
            else
            {
                throw new Exception("位读取时寄存器地址设置不正确，请使用 CIO0.1类似的地址格式");
            }
        }


        internal static RegRange OmronBitRegRangeParse(this string regName)
        {
            if (Regex.IsMatch(regName, bitAddrParrent))
            {
                // For CIO0.1-CIO1.2 the range runs from the first match (bit 1) to the last (bit
                // 18), and a single address gives start equal to end.
                var match = Regex.Matches(regName, bitAddrParrent);
                if (match.Count > 0)
                {
                    var startAddr = OmronBitRegParse(match[0].Value).StartAddress;
                    var endAddr = OmronBitRegParse(match[match.Count - 1].Value).StartAddress;
                    return new RegRange(startAddr, endAddr);

                }
                else
                {
                    throw new Exception("FINS 位读取时寄存器地址设置不正确，请使用 CIO0.1类似的地址格式");
                }
            }
            else
            {
                throw new Exception("FINS 位读取时寄存器地址设置不正确，请使用  CIO0.1类似的地址格式");
            }
        }
    }
}
