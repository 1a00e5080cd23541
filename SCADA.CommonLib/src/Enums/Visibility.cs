namespace SCADA.CommonLib.Enums
{
    /// <summary>
    /// 获取或设置在应用程序中引用的内容、元素或控件的状态值
    /// </summary>
    public enum Visibility : byte
    {
        /// <summary>
        /// 显示UI上位置
        /// </summary>
        Visible = 0,
        /// <summary>
        /// 不显示UI上位置
        /// </summary>
        Hidden = 1,
        /// <summary>
        /// 不包含在 UI的位置
        /// </summary>
        Collapsed = 2,
    }
}
