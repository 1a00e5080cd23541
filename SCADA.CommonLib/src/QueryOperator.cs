/*
 * Query comparison operators with explicit values 0 to 7; NotEqual (7) comes after the null checks
 * rather than next to Equal.
 */
namespace SCADA.CommonLib
{
    public enum QueryOperator
    {
        [EnumDisplay("默认")]
        Default = 0,
        [EnumDisplay("等于")]
        Equal = 1,
        [EnumDisplay("大于")]
        Bigger = 2,
        [EnumDisplay("小于")]
        Smaller = 3,
        [EnumDisplay("包含")]
        Like = 4,
        [EnumDisplay("为空")]
        IsNull = 5,
        [EnumDisplay("不为空")]
        NotNull = 6,
        [EnumDisplay("不等于")]
        NotEqual = 7
    }
}
