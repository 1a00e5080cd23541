using System;
using System.Collections.Generic;
using System.Linq;

namespace SCADA.Drive.Omron
{
    /// <summary>
    /// HostLink C模式应答: "@" + 单元号 + 命令头 + 结束码(2位) + 数据(每字4位16进制) + FCS + "*" + CR
    /// </summary>
    internal class CModelMessage : BaseMessage
    {
        private static readonly Dictionary<string, string> EndCodes = new Dictionary<string, string>
        {
            { "01", "运行模式下不能执行" },
            { "02", "监视模式下不能执行" },
            { "04", "地址超出范围" },
            { "0B", "编程模式下不能执行" },
            { "13", "FCS校验错误" },
            { "14", "格式错误" },
            { "15", "数据错误" },
            { "16", "命令不支持" },
            { "18", "帧长度错误" },
            { "19", "不能执行" },
            { "23", "存储区写保护" },
        };

        public CModelMessage(BaseDevice device, RegArea regArea) : base(device, regArea)
        {
        }

        public override void Decoding(List<byte> responseMsg)
        {
            base.Decoding(responseMsg);
            var text = MessageStr.TrimEnd('\r');
            // The shortest reply is "@00RD00" + FCS + "*".
            if (text.Length < 10 || text[0] != '@' || !text.EndsWith("*"))
            {
                ErrorMsg = "应答格式错误: " + text;
                return;
            }
            var body = text.Substring(0, text.Length - 3);
            if (CModelCmd.Fcs(body).ToString("X2") != text.Substring(text.Length - 3, 2))
            {
                ErrorMsg = "应答FCS校验错误: " + text;
                return;
            }
            var endCode = body.Substring(5, 2);
            if (endCode != "00")
            {
                ErrorMsg = EndCodes.TryGetValue(endCode, out var desc) ? $"结束码 {endCode}: {desc}" : "结束码 " + endCode;
                return;
            }
            var data = body.Substring(7);
            var words = new List<int>();
            for (int i = 0; i + 4 <= data.Length; i += 4)
            {
                words.Add(Convert.ToInt32(data.Substring(i, 4), 16));
            }
            if (RegArea?.RegDataType == RegDataType.Bit)
            {
                // One entry per bit, lowest bit of the first word first.
                foreach (var word in words)
                {
                    for (int b = 0; b < 16; b++)
                    {
                        Data.Add((word >> b) & 1);
                    }
                }
                return;
            }
            for (int i = 0; i < words.Count; i++)
            {
                Data.Add(words[i]);
                Short.Add((short)words[i]);
                int next = i + 1 < words.Count ? words[i + 1] : 0;
                // CDAB: the word at the lower address is the low half.
                Int32.Add(RegArea?.FourByteSeq == FourByteSeq.CDAB ? (next << 16) | words[i] : (words[i] << 16) | next);
                long int64 = 0;
                for (int k = 0; k < 4; k++)
                {
                    long w = i + k < words.Count ? words[i + k] : 0;
                    int64 |= RegArea?.OCTByteSeq == OCTByteSeq.EFGHABCD ? w << (16 * k) : w << (16 * (3 - k));
                }
                Int64.Add(int64);
            }
        }
    }
}
