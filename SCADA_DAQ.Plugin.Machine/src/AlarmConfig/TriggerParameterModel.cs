using SCADA.CommonLib;
using System;

namespace SCADA_DAQ.Plugin.Machine.AlarmConfig
{
    /// <summary>
    /// 触发事件所需要的参数
    /// </summary>
    public enum TriggerParameterModel
    {
        /// <summary>
        /// None and Idel have no EnumDisplay attribute, unlike every other member here.
        /// </summary>
        None = 0,
        /// <summary>
        /// Values 2 and 3 are not used. High through TimeOut share their last digit with the
        /// TriggerModel codes, e.g. HighEvent 104 and HighAlarm 204 both end in 4.
        /// </summary>
        Idel = 1,
        /// <summary>
        /// 超上限
        /// </summary>
        [EnumDisplay("超上限")]
        High = 4,
        /// <summary>
        /// 低下限
        /// </summary>
        [EnumDisplay("低下限")]
        Low = 5,
        /// <summary>
        /// 定值
        /// </summary>
        [EnumDisplay("定值")]
        ConstantValue = 6,
        /// <summary>
        /// 区间
        /// </summary>
        [EnumDisplay("区间")]
        Range = 7,
        /// <summary>
        /// 超时
        /// </summary>
        [EnumDisplay("超时")]
        TimeOut = 8,
        /// <summary>
        /// 值变化
        /// </summary>
        [EnumDisplay("值变化")]
        ValueChanged = 9,
    }
}
