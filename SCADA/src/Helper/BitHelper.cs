namespace SCADA
{
    /// <summary>
    /// 位操作
    /// </summary>
    public static class BitHelper
    {
        public static bool GetBit(this int value, int bitIndex)
        {
            return ((value >> bitIndex) & 1) == 1;
        }

        public static int SetBit(this int value, int bitIndex)
        {
            return value | (1 << bitIndex);
        }

        public static int ReSetBit(this int value, int bitIndex)
        {
            return value & ~(1 << bitIndex);
        }

        public static byte SetBit(this byte value, int bitIndex)
        {
            return (byte)(value | (1 << bitIndex));
        }

        public static byte ReSetBit(this byte value, int bitIndex)
        {
            return (byte)(value & ~(1 << bitIndex));
        }

        /// <summary>
        /// 取从 startBit 开始 length 位的值
        /// </summary>
        public static int GetRange(this int value, int startBit, int length)
        {
            return (value >> startBit) & ((1 << length) - 1);
        }
    }
}
