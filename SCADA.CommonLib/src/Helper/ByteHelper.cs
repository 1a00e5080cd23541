using System.Text;

namespace SCADA.CommonLib.Helper
{
    public static class ByteHelper
    {
        /// <summary>
        /// 字节数组转换为以空格分隔的大写十六进制字符串,如 "0A FF"
        /// </summary>
        public static string ByteToHexStr(byte[] bytes)
        {
            if (bytes == null)
            {
                return "";
            }
            var sb = new StringBuilder(bytes.Length * 3);
            for (int i = 0; i < bytes.Length; i++)
            {
                if (i > 0) sb.Append(' ');
                sb.Append(bytes[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
