namespace SCADA.CommonLib.Data.DIL
{
    /// <summary>
    /// Values start at 1, so default(GroupByType), which is 0, matches no member.
    /// </summary>
    public enum GroupByType
    {
        ///求和
        SUM = 0x01,

        /// <summary>
        /// 统计总数
        /// </summary>
        Count = 0x02,
        /// <summary>
        /// 求平均
        /// </summary>
        AVG = 0x03
    }
}
