using System.Collections.Generic;
using System.Linq;

namespace SCADA.Drive.VelvoRa
{
    /// <summary>
    /// 恒远驱动器读命令. The code shows only the reply framing (two leading characters, the value
    /// with ',' separators, "%%" at the end); the request is framed here, as no caller shows it, as
    /// "%%" + 组 + 类型 + "," + 地址(16进制) + "%%".
    /// </summary>
    public class CNCCmd : BaseCmd
    {
        /// <summary>
        /// 组 ("5" for the X/Y signals, empty for the others)
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// 类型 ("0"=X, "1"=Y or status, "3"=parameter)
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public int Addr { get; set; }

        public override List<byte> Encoding()
        {
            SendByte = $"%%{Group}{Type},{Addr:X}%%".Select(t => (byte)t).ToList();
            return SendByte;
        }
    }
}
