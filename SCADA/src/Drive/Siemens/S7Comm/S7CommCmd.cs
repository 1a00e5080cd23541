using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SCADA.Drive.Siemens.S7Comm
{
    /// <summary>
    /// S7comm 报文头(10字节):32 ROSCTR 0000 PDU引用 参数长度 数据长度
    /// </summary>
    public class S7CommCmdHeader
    {
        /// <summary>
        /// ROSCTR,1 为作业请求
        /// </summary>
        public byte MessageType { get; set; } = 0x01;

        /// <summary>
        /// PDU 引用号
        /// </summary>
        public int ProtocolDataUnit { get; set; }

        public int ParameterLength { get; set; }

        public int DataLength { get; set; }

        public List<byte> Encoding()
        {
            return new List<byte>
            {
                0x32, MessageType, 0x00, 0x00,
                (byte)(ProtocolDataUnit >> 8), (byte)ProtocolDataUnit,
                (byte)(ParameterLength >> 8), (byte)ParameterLength,
                (byte)(DataLength >> 8), (byte)DataLength
            };
        }
    }

    /// <summary>
    /// S7comm 读写变量命令(ISO-on-TCP)
    /// 读:Address 为字节地址,DataLength 为字节数;
    /// 写:位区域时 Address 为位地址(字节*8+位),否则为字节地址,WriteParams 每项一个字节
    /// </summary>
    public class S7CommCmd : BaseCmd
    {
        public int DBNo { get; set; }

        /// <summary>
        /// 区域代码:I 0x81, Q 0x82, M 0x83, DB/V 0x84, PI 0x80
        /// </summary>
        internal byte AreaCode
        {
            get
            {
                var name = RegArea?.AreaName ?? "";
                if (name.StartsWith("DB") || name == "STRING" || name == "DTL" || name.StartsWith("V"))
                    return 0x84;
                if (name.StartsWith("PI") || name.StartsWith("PQ"))
                    return 0x80;
                if (name.StartsWith("I"))
                    return 0x81;
                if (name.StartsWith("Q"))
                    return 0x82;
                if (name.StartsWith("M"))
                    return 0x83;
                throw new Exception("S7协议不支持的区域:" + name);
            }
        }

        internal bool IsBitWrite => DataDirect == DataDirect.Write && RegArea?.RegDataType == RegDataType.Bit;

        /// <summary>
        /// 参数区中的一个变量项(12字节)
        /// </summary>
        internal List<byte> ItemEncoding()
        {
            int bitAddress = IsBitWrite ? Address : Address * 8;
            int length = IsBitWrite ? 1 : DataLength;
            return new List<byte>
            {
                0x12, 0x0A, 0x10,
                (byte)(IsBitWrite ? 0x01 : 0x02),
                (byte)(length >> 8), (byte)length,
                (byte)(DBNo >> 8), (byte)DBNo,
                AreaCode,
                (byte)(bitAddress >> 16), (byte)(bitAddress >> 8), (byte)bitAddress
            };
        }

        /// <summary>
        /// 数据区中的一项:返回码 00、传输尺寸(03 位 / 04 字节)、位长度、数据
        /// </summary>
        internal List<byte> DataEncoding()
        {
            var values = (WriteParams ?? new List<int>()).Select(t => (byte)t).ToList();
            if (IsBitWrite)
            {
                return new List<byte> { 0x00, 0x03, 0x00, 0x01, (byte)(values.FirstOrDefault() == 0 ? 0 : 1) };
            }
            int bits = values.Count * 8;
            var data = new List<byte> { 0x00, 0x04, (byte)(bits >> 8), (byte)bits };
            data.AddRange(values);
            return data;
        }

        internal static List<byte> Pack(List<byte> parameter, List<byte> data)
        {
            var header = new S7CommCmdHeader() { ProtocolDataUnit = 0x01, ParameterLength = parameter.Count, DataLength = data.Count }.Encoding();
            int total = 7 + header.Count + parameter.Count + data.Count;
            var msg = new List<byte> { 0x03, 0x00, (byte)(total >> 8), (byte)total, 0x02, 0xF0, 0x80 };
            msg.AddRange(header);
            msg.AddRange(parameter);
            msg.AddRange(data);
            return msg;
        }

        public override List<byte> Encoding()
        {
            if (DataDirect == DataDirect.Read)
            {
                var parameter = new List<byte> { 0x04, 0x01 };
                parameter.AddRange(ItemEncoding());
                return Pack(parameter, new List<byte>());
            }
            else
            {
                var parameter = new List<byte> { 0x05, 0x01 };
                parameter.AddRange(ItemEncoding());
                return Pack(parameter, DataEncoding());
            }
        }
    }

    /// <summary>
    /// 一次写入多个变量的命令
    /// </summary>
    public class S7MulWriteCmd : BaseCmd
    {
        public List<S7CommCmd> S7CommCmds { get; set; } = new List<S7CommCmd>();

        public override List<byte> Encoding()
        {
            var parameter = new List<byte> { 0x05, (byte)S7CommCmds.Count };
            var data = new List<byte>();
            for (int i = 0; i < S7CommCmds.Count; i++)
            {
                var cmd = S7CommCmds[i];
                cmd.DataDirect = DataDirect.Write;
                parameter.AddRange(cmd.ItemEncoding());
                var item = cmd.DataEncoding();
                data.AddRange(item);
                // Every data item but the last is padded to an even length.
                if (i < S7CommCmds.Count - 1 && item.Count % 2 == 1)
                    data.Add(0x00);
            }
            return S7CommCmd.Pack(parameter, data);
        }
    }

    /// <summary>
    /// S7 位地址,StartAddress = 字节地址*8+位
    /// </summary>
    public class S7BitReg
    {
        public S7BitReg(int byteAddr, int bitAddr)
        {
            ByteAddr = byteAddr;
            BitAddr = bitAddr;
        }

        public int ByteAddr { get; }

        public int BitAddr { get; }

        public int StartAddress => ByteAddr * 8 + BitAddr;
    }

    public class S7BitRegRange
    {
        public S7BitReg StartReg { get; set; }

        public S7BitReg EndReg { get; set; }

        public int StartAddr => StartReg.StartAddress;

        public int EndAddr => EndReg.StartAddress;
    }

    public static class S7BitRegExtersion
    {
        static readonly Regex BitRegex = new Regex(@"(\d+)\.(\d+)\s*$", RegexOptions.Compiled);

        /// <summary>
        /// 解析 I0.1 / DBX3.2 / DB1.DBX3.2 这类位地址(取末尾的 字节.位)
        /// </summary>
        public static S7BitReg S7BitRegParse(this string regName)
        {
            var m = BitRegex.Match(regName);
            if (!m.Success)
                throw new Exception("S7位地址格式不正确:" + regName);
            return new S7BitReg(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
        }

        /// <summary>
        /// 解析 I0.0~I1.7 / DBX0.0~1.7 这类位范围,单个地址得到起止相同的范围
        /// </summary>
        public static S7BitRegRange S7BitRegRangeParse(this string regNameRange)
        {
            var parts = regNameRange.Split('~');
            var start = parts[0].S7BitRegParse();
            var end = parts.Length > 1 ? parts[1].S7BitRegParse() : start;
            return new S7BitRegRange { StartReg = start, EndReg = end };
        }
    }

    /// <summary>
    /// S7 报文数据区解码
    /// </summary>
    public static class S7200Helper
    {
        /// <summary>
        /// 按区域类型解码数据区:位区域每位一项(低位在前),其它区域每个字节偏移一项(大端,宽度由区域决定),
        /// 同时填充 Short/Int32/Int64
        /// </summary>
        public static List<int> MsgDecoding(BaseMessage message, List<byte> dataBody)
        {
            var data = new List<int>();
            var area = message.RegArea;
            if (area != null && area.RegDataType == RegDataType.Bit)
            {
                foreach (var b in dataBody)
                {
                    for (int bit = 0; bit < 8; bit++)
                        data.Add((b >> bit) & 1);
                }
                return data;
            }
            var bytes = dataBody.Concat(new byte[7]).ToArray();
            int width = area == null ? 1 : (int)area.AddressWidth / 8;
            message.Short.Clear();
            message.Int32.Clear();
            message.Int64.Clear();
            for (int i = 0; i < dataBody.Count; i++)
            {
                int value = 0;
                for (int j = 0; j < Math.Max(width, 1); j++)
                    value = (value << 8) + bytes[i + j];
                data.Add(value);
                message.Short.Add(BitConverter.ToInt16(bytes.Skip(i).Take(2).Reverse().ToArray(), 0));
                message.Int32.Add(BitConverter.ToInt32(bytes.Skip(i).Take(4).Reverse().ToArray(), 0));
                message.Int64.Add(BitConverter.ToInt64(bytes.Skip(i).Take(8).Reverse().ToArray(), 0));
            }
            return data;
        }
    }
}
