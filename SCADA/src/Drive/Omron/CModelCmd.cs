using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SCADA.Drive.Omron
{
    /// <summary>
    /// HostLink C模式命令: "@" + 单元号(2位) + 命令头(2字符) + 正文 + FCS(2位16进制) + "*" + CR
    /// </summary>
    internal class CModelCmd : BaseCmd
    {
        /// <summary>
        /// 读/写命令头: CIO=RR/WR, H=RH/WH, A=RJ/WJ, D=RD/WD, T/C=RC/WC, E=RE/WE
        /// </summary>
        private static readonly Dictionary<string, string[]> HeaderCodes = new Dictionary<string, string[]>
        {
            { nameof(OmronAddress.CIO), new[] { "RR", "WR" } },
            { nameof(OmronAddress.H), new[] { "RH", "WH" } },
            { nameof(OmronAddress.A), new[] { "RJ", "WJ" } },
            { nameof(OmronAddress.D), new[] { "RD", "WD" } },
            { nameof(OmronAddress.T), new[] { "RC", "WC" } },
            { nameof(OmronAddress.C), new[] { "RC", "WC" } },
            { nameof(OmronAddress.E), new[] { "RE", "WE" } },
        };

        /// <summary>
        /// FCS: 从 '@' 到正文最后一个字符的异或
        /// </summary>
        internal static byte Fcs(string text)
        {
            byte fcs = 0;
            foreach (var c in text)
            {
                fcs ^= (byte)c;
            }
            return fcs;
        }

        public override List<byte> Encoding()
        {
            if (IsCoded && DataDirect == DataDirect.Read)
            {
                return SendByte;
            }
            if (!HeaderCodes.TryGetValue(RegArea.AreaName, out var headers))
            {
                throw new NotSupportedException($"C model 不支持 {RegArea.AreaName} 区");
            }
            var sb = new StringBuilder();
            sb.Append('@').Append((DeviceAddress % 100).ToString("D2"));
            sb.Append(headers[DataDirect == DataDirect.Read ? 0 : 1]);
            if (RegArea.AreaName == nameof(OmronAddress.E))
            {
                // RE/WE take the EM bank as two digits; "E" alone is the current bank (two spaces).
                sb.Append(RegArea.AreaName.Length > 1 ? MsgExtersion.HexToInt(RegArea.AreaName.Substring(1)).ToString("X2") : "  ");
            }
            sb.Append(Address.ToString("D4"));
            if (DataDirect == DataDirect.Read)
            {
                sb.Append(DataLength.ToString("D4"));
            }
            else
            {
                foreach (var p in WriteParams)
                {
                    sb.Append((p & 0xffff).ToString("X4"));
                }
            }
            sb.Append(Fcs(sb.ToString()).ToString("X2")).Append("*\r");
            SendByte = System.Text.Encoding.ASCII.GetBytes(sb.ToString()).ToList();
            IsCoded = true;
            return SendByte;
        }
    }
}
