using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.AlarmConfig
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
        /// 值变化执行事件
        /// </summary>
        [EnumDisplay("值变化执行事件")]
        ChangedEvent = 101,
        /// <summary>
        /// 上升沿执行事件
        /// </summary>
        [EnumDisplay("上升沿执行事件")]
        RaiseEvent = 102,
        /// <summary>
        /// 下降沿执行事件
        /// </summary>
        [EnumDisplay("下降沿执行事件")]
        FallingEvent = 103,
        /// <summary>
        /// 超上限执行事件
        /// </summary>
        [EnumDisplay("超上限执行事件")]
        HighEvent = 104,
        /// <summary>
        /// 低下限执行事件
        /// </summary>
        [EnumDisplay("低下限执行事件")]
        LowEvent = 105,
        /// <summary>
        /// 定值执行事件
        /// </summary>
        [EnumDisplay("定值执行事件")]
        ValueEvent = 106,
        /// <summary>
        /// 区间执行事件
        /// </summary>
        [EnumDisplay("区间执行事件")]
        RangeEvent = 107,
        /// <summary>
        /// 超时触发事件
        /// </summary>
        [EnumDisplay("超时触发事件")]
        TimeOutEvent = 108,
        /// <summary>
        /// 值变化触发报警
        /// </summary>
        [EnumDisplay("值变化触发报警")]
        ChangedAlarm = 201,
        /// <summary>
        /// 超上限触发报警
        /// </summary>
        [EnumDisplay("超上限触发报警")]
        HighAlarm = 204,
        /// <summary>
        /// 低下限触发报警
        /// </summary>
        [EnumDisplay("低下限触发报警")]
        LowAlarm = 205,
        /// <summary>
        /// 定值触发报警
        /// </summary>
        [EnumDisplay("定值触发报警")]
        ValueAlarm = 206,
        /// <summary>
        /// 区间触发报警
        /// </summary>
        [EnumDisplay("区间触发报警")]
        RangeAlarm = 207,
        /// <summary>
        /// 超时触发报警
        /// </summary>
        [EnumDisplay("超时触发报警")]
        TimeOutAlarm = 208,
    }
}
