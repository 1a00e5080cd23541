/*
 * Each run state is a single bit, from Offline (1) to Breakdown (32), so states can combine; None
 * (0) sets no bit.
 */
using System;

namespace SCADA.CommonLib
{
    [Flags]
    public enum DeviceRunState
    {
        [EnumDisplay("启动中")]
        None = 0,
        [EnumDisplay("离线")]
        Offline = 1 << 0,
        [EnumDisplay("自动运行")]
        Auto = 1 << 1,
        [EnumDisplay("手动运行")]
        Manual = 1 << 2,
        [EnumDisplay("待机")]
        Standby = 1 << 3,
        [EnumDisplay("停机")]
        Stop = 1 << 4,
        [EnumDisplay("报警/故障")]
        Breakdown = 1 << 5
    }
}
