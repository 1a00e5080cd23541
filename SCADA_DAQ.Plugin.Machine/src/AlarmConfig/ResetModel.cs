using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.AlarmConfig
{
    /// <summary>
    /// 事件与报警复位模式
    /// </summary>
    public enum ResetModel
    {
        /// <summary>
        /// 不复位
        /// </summary>
        [EnumDisplay("不复位")]
        None = 0,
        /// <summary>
        /// 触发时
        /// </summary>
        [EnumDisplay("触发时")]
        Trigging = 1,
        /// <summary>
        /// 延迟
        /// </summary>
        [EnumDisplay("延迟")]
        AfterDelay = 2,
        /// <summary>
        /// 执行完成
        /// </summary>
        [EnumDisplay("执行完成")]
        AfterExcute = 3,
        /// <summary>
        /// 执行OK
        /// </summary>
        [EnumDisplay("执行OK")]
        AfterExcuteOK = 4,
        /// <summary>
        /// 执行NG
        /// </summary>
        [EnumDisplay("执行NG")]
        AfterExcuteNG = 5,
    }
}
