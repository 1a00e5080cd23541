/*
 * Event data for one bit change: its name, address, new state and old state.
 */
using System;

namespace SCADA.Drive
{
    public class RegBitChangeEventArgs : EventArgs
    {
        public string BitName { get; set; }
        public int BitAddr { get; set; }
        public bool Value { get; set; }
        public bool OldValue { get; set; }
    }
}
