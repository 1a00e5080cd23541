/*
 * Names the properties a link can expose (reading, variable and register names, unit, quality,
 * timestamps, annotation, device ID), each with a display caption.
 */
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine
{
    public enum LinkProperty
    {
        [EnumDisplay("读数值")]
        Reading,
        [EnumDisplay("变量名")]
        Variable,
        [EnumDisplay("寄存器名")]
        RegName,
        [EnumDisplay("单位")]
        Unit,
        [EnumDisplay("质量戳")]
        Quality,
        [EnumDisplay("时间戳")]
        Timestamp,
        [EnumDisplay("注释")]
        Annotation,
        [EnumDisplay("当前时间")]
        DateTime,
        [EnumDisplay("设备ID")]
        DeviceId,
    }
}
