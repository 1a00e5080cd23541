/*
 * Converts between Panasonic-style bit register names and flat bit numbers. FPBitRegParse splits a
 * name into area, word and bit. FPBitReg folds word and bit into one number as word*16+bit, and
 * FBIntToFPBitRegAddr turns that number back into a name body. FPBitRegRangeParse applies the
 * parse to both ends of a range.
 */
using System;
using System.Text.RegularExpressions;
using SCADA.Drive;

namespace SCADA.Drive.Panasonic
{
    class FPBitReg
    {
        public FPBitReg(int byteAddr, int bitAddr, string regAreaName)
        {
            WordAddr = byteAddr;
            BitAddr = bitAddr;
            RegAreaName = regAreaName;
        }

        public string RegAreaName { get; private set; }
        public int WordAddr { get; private set; }
        public int BitAddr { get; private set; }

        public int StartAddress { get { return WordAddr * 16 + BitAddr; } }
    }

    static class FPExtersions
    {
        /// <summary>
        /// X1F类转换为对应的bit寄存器
        /// </summary>
        /// <param name="regName"></param>
        /// <returns></returns>
        internal static FPBitReg FPBitRegParse(this string regName)
        {
            // The last hex digit is the bit and the decimal digits before it are the word, so
            // "X01F" gives area "X", word 1, bit 15. The regex takes the run of digits at the
            // end of the name.
            var hexAddr = Regex.Match(regName, @"\d{0,}[0-9a-fA-F]{1}$").Value;
            // A name whose last character is not a hex digit, such as "X01G", matches nothing and
            // throws below.
            if (hexAddr.Length> 0)
            {
                string wordAddrStr = "0";
                // A single matched character, as in "X1", is only a bit, so the word stays 0.
                if (hexAddr.Length != 1)
                {
                    wordAddrStr = hexAddr.Substring(0, hexAddr.Length - 1);
                }
                string bitAddrStr = hexAddr.Substring(hexAddr.Length - 1, 1);

                return new FPBitReg(int.Parse(wordAddrStr), bitAddrStr.HexToInt(), regName.Substring(0, regName.Length - hexAddr.Length));
            }
            else
            {
                throw new Exception("位读取时寄存器地址设置不正确，请使用 X01F类似的地址格式");
            }

        }


        internal static RegRange FPBitRegRangeParse(this string regRangeName)
        {
            // The lookbehind needs at least one non-space character before each match, so the
            // leading area letter is never matched; "X01F~X02E" yields "01F" and "02E".
            var fstAndendAddr = Regex.Matches(regRangeName, @"(?<=^\S{1,})\d{0,}[0-9a-fA-F]{1}");
            if (fstAndendAddr.Count>0)
            {
                // Only the first and last matches count, and a lone "X01F" gives the range 31 to
                // 31; the area is dropped because the matched values carry no letters.
                var fstAddr = fstAndendAddr[0].Value.FPBitRegParse();
                var endAddr = fstAndendAddr[fstAndendAddr.Count-1].Value.FPBitRegParse();
                return new RegRange(fstAddr.StartAddress, endAddr.StartAddress);
            }
            else
            {
                throw new Exception($"{regRangeName}没有找到有效地址,请使用\"X01F~X02E\"类似格式");
            }
        }

        /// <summary>
        /// PLC实际地址转换为bit地址16进制
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        internal static string FBIntToFPBitRegAddr(this int address)
        {
            // This is the inverse of StartAddress: 31 gives word 1 and bit 15, written as "001F"
            // with the word padded to three decimal digits.
            var eL = address / 16;
            var jY = address % 16;
            return eL.ToString("D3") + jY.ToString("X1");
        }
    }
}
