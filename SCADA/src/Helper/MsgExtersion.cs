using System;
using System.Collections.Generic;
using System.Linq;

namespace SCADA
{
    /// <summary>
    /// 报文处理扩展
    /// </summary>
    public static class MsgExtersion
    {
        /// <summary>
        /// 取报文中 start 到 end(不含)的部分,end 超出时取到末尾
        /// </summary>
        public static List<byte> SubBody(this List<byte> msg, int start, int end)
        {
            if (msg == null || start >= msg.Count)
                return new List<byte>();
            end = Math.Min(end, msg.Count);
            return msg.Skip(start).Take(end - start).ToList();
        }

        /// <summary>
        /// 16进制文本转整数
        /// </summary>
        public static int HexToInt(this string hex)
        {
            return Convert.ToInt32(hex, 16);
        }
    }
}
