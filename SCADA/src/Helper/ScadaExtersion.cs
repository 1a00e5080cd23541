using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace SCADA
{
    /// <summary>
    /// 通用扩展方法:日志输出、校验、字节显示
    /// </summary>
    public static class ScadaExtersion
    {
        /// <summary>
        /// 输出调试信息
        /// </summary>
        public static void PrintDebugLine(this string msg)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {msg}");
        }

        /// <summary>
        /// 输出错误信息
        /// </summary>
        public static void PrintTraceError(this string msg)
        {
            Trace.TraceError($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {msg}");
        }

        public static void Print(this Exception ex)
        {
            PrintTraceError(ex?.ToString());
        }

        /// <summary>
        /// 和校验:从 start 到 end(不含)字节累加取低8位
        /// </summary>
        public static byte CheckSum(this IEnumerable<byte> bytes, int start = 0, int end = int.MaxValue)
        {
            int sum = 0;
            int i = 0;
            foreach (var b in bytes)
            {
                if (i >= end)
                    break;
                if (i >= start)
                    sum += b;
                i++;
            }
            return (byte)(sum & 0xFF);
        }

        /// <summary>
        /// Modbus CRC16,BitConverter.GetBytes 的结果即为低字节在前的发送顺序
        /// </summary>
        public static ushort CheckCRC(this IEnumerable<byte> bytes)
        {
            ushort crc = 0xFFFF;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x0001) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc = (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// 字节转16进制文本,以空格分隔,如 "01 0A FF"
        /// </summary>
        public static string ByteToHexStr(this IEnumerable<byte> bytes)
        {
            if (bytes == null)
                return string.Empty;
            return string.Join(" ", bytes.Select(t => t.ToString("X2")));
        }

        /// <summary>
        /// 字节按ASCII转为文本
        /// </summary>
        public static string ListToString(this IEnumerable<byte> bytes)
        {
            if (bytes == null)
                return string.Empty;
            return Encoding.ASCII.GetString(bytes.ToArray());
        }
    }
}
