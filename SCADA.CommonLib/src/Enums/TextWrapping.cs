namespace SCADA.CommonLib.Enums
{
    /// <summary>
    /// 指定当文本内容未显示完时是自动换行还是超出边界
    /// </summary>
    public enum TextWrapping
    {
        /// <summary>
        /// 允许文本超出边界
        /// </summary>
        WrapWithOverflow,
        /// <summary>
        /// 不换行
        /// </summary>
        NoWrap,
        /// <summary>
        /// 换行
        /// </summary>
        Wrap,
    }
}
