/*
 * Observable row for viewing and writing one 64-bit register. The register name and current value
 * are read-only displays, and the new value is editable. Each value setter also raises a
 * notification for its hex companion, but only when Set reports an actual change, so the hex
 * columns stay in step.
 */
using SCADA.CommonLib;
using System.ComponentModel;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.ScadaTestTool
{
    class WriteInt64Model : ObservableObject
    {
        private string _RegName;
        [AutoViewProperty("寄存器")]
        [ReadOnly(true)]
        public string RegName
        {
            get => _RegName;
            set => Set(ref _RegName, value, nameof(RegName));
        }

        private long _CurrentValue;
        [AutoViewProperty("当前值")]
        [ReadOnly(true)]
        public long CurrentValue
        {
            get => _CurrentValue;
            set { if (Set(ref _CurrentValue, value, nameof(CurrentValue))) OnPropertyChanged(nameof(CurrentValueHex)); }
        }

        [AutoViewProperty("当前值(HEX)")]
        [ReadOnly(true)]
        public string CurrentValueHex
        {
            // X16 pads to 16 hex digits; a negative value shows its two's-complement form, for
            // example -1 gives FFFFFFFFFFFFFFFF.
            get => CurrentValue.ToString("X16");
        }

        private long _NewValue;
        [AutoViewProperty("写入值(Int64)")]
        public long NewValue
        {
            get => _NewValue;
            set { if (Set(ref _NewValue, value, nameof(NewValue))) OnPropertyChanged(nameof(NewValueHex)); }
        }

        [AutoViewProperty("写入值(HEX)")]
        [ReadOnly(true)]
        public string NewValueHex
        {
            get => NewValue.ToString("X16");
        }
    }
}
