using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.AlarmConfig
{
    /// <summary>
    /// 触发事件类型
    /// </summary>
    public enum EventExcuteType
    {
        /// <summary>
        /// 不执行
        /// </summary>
        [EnumDisplay("不执行")]
        None = 0,
        /// <summary>
        /// 执行表达式
        /// </summary>
        [EnumDisplay("执行表达式")]
        Expression = 1,
        /// <summary>
        /// 执行委托
        /// </summary>
        [EnumDisplay("执行委托")]
        Handle = 2,
    }
}
