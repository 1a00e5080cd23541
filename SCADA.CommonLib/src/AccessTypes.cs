/*
 * Permission levels as bits: ReadWrite (3) and Administrator (5) both include the Read bit (1), so
 * testing that bit matches all three.
 */
namespace SCADA.CommonLib
{
    public enum AccessTypes
    {
        /// <summary>
        /// 不可写，不可写
        /// </summary>
        [EnumDisplay("不可见")]
        NoVisible = 0,
        [EnumDisplay("只读")]
        Read = 1 << 0,
        [EnumDisplay("可读可写")]
        ReadWrite = Read | 1 << 1,
        [EnumDisplay("全部权限")]
        Administrator = Read | 1 << 2
    }
}
