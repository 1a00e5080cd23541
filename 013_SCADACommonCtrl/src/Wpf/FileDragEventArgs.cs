using System;

namespace SCADA.CommonCtrl.Wpf
{
    // PART B PLACEHOLDER: part A (w-ctrla) owns FileDragEventArgs; at the merge keep A's copy of this file.
    // SmartGrid only needs a parameterless constructor and a settable FileName.
    public class FileDragEventArgs : EventArgs
    {
        public string FileName { get; set; }
    }
}
