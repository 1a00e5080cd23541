using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.MiniBoard
{
    /// <summary> 
    /// 看板布局
    /// </summary>
    public enum BoardLayout
    {
        /// <summary>
        /// 自动
        /// </summary>
        [EnumDisplay("自动")]
        Auto = 0,
        /// <summary>
        /// 行列
        /// </summary>
        [EnumDisplay("行列")]
        Matrix = 1,
        /// <summary>
        /// 样式
        /// </summary>
        [EnumDisplay("Css样式")]
        Css = 2
    }
}
