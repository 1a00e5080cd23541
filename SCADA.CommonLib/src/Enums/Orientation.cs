namespace SCADA.CommonLib.Enums
{
    /// <summary>
    /// 方向表示在显示WPF控件时是横向还是纵向
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// 水平的
        /// </summary>
        Horizontal,
        /// <summary>
        /// 垂直的
        /// </summary>
        Vertical,
    }
}
