/*
 * Lists the ways a storage task can be triggered: not at all, on a fixed cycle, or by a register.
 */
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.Machine.HDAConfig
{
    public enum HDATriggerModel
    {
        [SCADA.CommonLib.EnumDisplay("不触发")]
        None,
        [SCADA.CommonLib.EnumDisplay("周期触发")]
        Cycle,
        [SCADA.CommonLib.EnumDisplay("寄存器触发")]
        RegTrigger,
    }
}
