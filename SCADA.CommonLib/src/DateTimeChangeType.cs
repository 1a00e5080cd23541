/*
 * Nested flags: DayChanged (7) includes HourChanged (3), which includes MinuteChanged (1);
 * ClassChanged (16) stands apart, and SecondChanged is 0.
 */
using System;

namespace SCADA.CommonLib
{
    [Flags]
    public enum DateTimeChangeType
    {
        [EnumDisplay("秒变化")]
        SecondChanged = 0,
        [EnumDisplay("分钟变化")]
        MinuteChanged = 1 << 0,
        [EnumDisplay("小时变化")]
        HourChanged = MinuteChanged | 1 << 1,
        [EnumDisplay("天变化")]
        DayChanged = HourChanged | 1 << 2,
        [EnumDisplay("班次变化")]
        ClassChanged = 1 << 4,
    }

}
