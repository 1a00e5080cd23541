using System;

namespace SCADA.Drive
{
    public class RegValueChangedEventArgs : EventArgs
    {
        public int? NewValue { get; set; }

        public int? OldValue { get; set; }
    }

    public class RegReadValueChangedEventArgs : EventArgs
    {
        public object NewValue { get; set; }

        public object OldValue { get; set; }
    }
}
