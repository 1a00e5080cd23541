using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SCADA
{
    /// <summary>
    /// 寄存器名称与地址的解析
    /// </summary>
    public static class TagExtersion
    {
        static readonly Regex AreaRegex = new Regex(@"^\d*[\p{L}_]+", RegexOptions.Compiled);

        /// <summary>
        /// 取寄存器名称的区域部分,如 D100 得 D, VW10 得 VW, 4X1 得 4X, 遥测16385 得 遥测
        /// </summary>
        public static string AreaParse(this string regName)
        {
            if (string.IsNullOrEmpty(regName))
                return regName;
            var m = AreaRegex.Match(regName.Trim());
            return m.Success ? m.Value : string.Empty;
        }

        /// <summary>
        /// 取寄存器名称的地址部分(区域之后, '.' 或 '~' 之前),按指定进制解析
        /// </summary>
        public static int AddrParse(this string regName, AddressType addressType)
        {
            var text = regName.Trim();
            var area = AreaParse(text);
            text = text.Substring(area?.Length ?? 0);
            var end = text.IndexOfAny(new[] { '.', '~', '[' });
            if (end >= 0)
                text = text.Substring(0, end);
            // Names without an address part (MODEL, OPC node ids such as ns=2;s=Tag) have address 0.
            if (!Regex.IsMatch(text, addressType == AddressType.HEX ? "^[0-9A-Fa-f]+$" : "^[0-9]+$"))
                return 0;
            return ParseNumber(text, addressType);
        }

        static int ParseNumber(string text, AddressType addressType)
        {
            switch (addressType)
            {
                case AddressType.OCT:
                    return Convert.ToInt32(text, 8);
                case AddressType.HEX:
                    return Convert.ToInt32(text, 16);
                default:
                    return int.Parse(text);
            }
        }

        /// <summary>
        /// 解析 D100~D110 或 D100~110,单个寄存器得到起止相同的范围
        /// </summary>
        public static RegRange RangeParse(this string regNameRange, AddressType addressType)
        {
            var parts = regNameRange.Split('~');
            var min = AddrParse(parts[0], addressType);
            var max = min;
            if (parts.Length > 1 && !string.IsNullOrWhiteSpace(parts[1]))
            {
                max = AddrParse(parts[1], addressType);
            }
            return new RegRange(Math.Min(min, max), Math.Max(min, max));
        }

        /// <summary>
        /// 地址按进制转为文本
        /// </summary>
        public static string IntToAddr(int address, AddressType addressType)
        {
            switch (addressType)
            {
                case AddressType.OCT:
                    return Convert.ToString(address, 8);
                case AddressType.HEX:
                    return address.ToString("X");
                default:
                    return address.ToString();
            }
        }

        /// <summary>
        /// 地址转为带区域名的寄存器名称
        /// </summary>
        public static string IntToAddr(int address, RegArea regArea)
        {
            return regArea.AreaName + IntToAddr(address, regArea.AddressType);
        }

        /// <summary>
        /// 字符转整数,第一个字符在低字节,如 "AB" 得 0x4241
        /// </summary>
        public static int CharToInt(this string str)
        {
            var bytes = Encoding.ASCII.GetBytes(str ?? string.Empty);
            int value = 0;
            for (int i = 0; i < bytes.Length && i < 4; i++)
            {
                value |= bytes[i] << (8 * i);
            }
            return value;
        }

        public static List<byte> ToByteList(this string str)
        {
            return Encoding.ASCII.GetBytes(str ?? string.Empty).ToList();
        }

        /// <summary>
        /// 交换每两个字节的顺序(AB与BA互换)
        /// </summary>
        public static byte[] TowByteSwap(this byte[] bytes, int bytesPerAddress)
        {
            var rtn = bytes.ToArray();
            for (int i = 0; i + 1 < rtn.Length; i += 2)
            {
                var tmp = rtn[i];
                rtn[i] = rtn[i + 1];
                rtn[i + 1] = tmp;
            }
            return rtn;
        }

        /// <summary>
        /// 交换4字节值的高低字(ABCD与CDAB互换);每个地址已有4字节(bytesPerAddress&gt;=4)时不交换
        /// </summary>
        public static byte[] FourByteSwap(this byte[] bytes, int bytesPerAddress)
        {
            var rtn = bytes.ToArray();
            if (bytesPerAddress >= 4)
                return rtn;
            for (int i = 0; i + 3 < rtn.Length; i += 4)
            {
                Array.Copy(bytes, i, rtn, i + 2, 2);
                Array.Copy(bytes, i + 2, rtn, i, 2);
            }
            return rtn;
        }

        /// <summary>
        /// 交换8字节值的高低双字(ABCDEFGH与EFGHABCD互换);每个地址已有8字节时不交换
        /// </summary>
        public static byte[] OCTByteSwap(this byte[] bytes, int bytesPerAddress)
        {
            var rtn = bytes.ToArray();
            if (bytesPerAddress >= 8)
                return rtn;
            for (int i = 0; i + 7 < rtn.Length; i += 8)
            {
                Array.Copy(bytes, i, rtn, i + 4, 4);
                Array.Copy(bytes, i + 4, rtn, i, 4);
            }
            return rtn;
        }
    }
}
