using SCADA.CommonLib;
namespace SCADA_DAQ.Plugin.Machine.TriggerTask
{
    /// <summary>
    /// 触发模式
    /// </summary>
    public enum TriggerModel
    {
        /// <summary>
        /// 不触发
        /// </summary>
        [EnumDisplay("不触发")]
        None = 0,
        /// <summary>
        /// 周期触发
        /// </summary>
        [EnumDisplay("周期触发")]
        Cyc = 1,
        /// <summary>
        /// 寄存器触发
        /// </summary>
        [EnumDisplay("寄存器触发")]
        Reg = 2,
        /// <summary>
        /// Cron定时触发
        /// </summary>
        [EnumDisplay("定时触发")]
        Cron = 3,
    }
}
