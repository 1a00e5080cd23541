using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.MiniBoard
{
    /// <summary>
    /// 卡片样式
    /// </summary>
    public enum CardStyle
    {
        /// <summary>
        /// 默认
        /// </summary>
        [EnumDisplay("默认")]
        None = 0,
        /// <summary>
        /// 样式1
        /// </summary>
        [EnumDisplay("样式1")]
        Style1 = 1,
        /// <summary>
        /// 样式2
        /// </summary>
        [EnumDisplay("样式2")]
        Style2 = 2,
        /// <summary>
        /// 样式3
        /// </summary>
        [EnumDisplay("样式3")]
        Style3 = 3
    }
}
