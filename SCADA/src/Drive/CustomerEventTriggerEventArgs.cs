/*
 * Event data for a register value change: the register, its old and new values, names and a
 * trigger mode number.
 */
using System;

namespace SCADA.Drive
{
    public class CustomerEventTriggerEventArgs : EventArgs
    {
        public RegInfo Reg { get; set; }
        public object NewValue { get; set; }
        public object OldValue { get; set; }
        public string RegName { get; set; }
        public string Variable { get; set; }
        public int TriggerModel { get; set; }
    }
}
