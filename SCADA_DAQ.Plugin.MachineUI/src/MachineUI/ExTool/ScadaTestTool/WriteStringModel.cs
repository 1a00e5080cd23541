/*
 * Observable row for writing a string register. The register name and current text are read-only,
 * and the new text is editable with a declared maximum length of 16. Its two "hex" properties
 * return the text itself with no conversion, and each is re-notified only when its source value
 * changes.
 */
using SCADA.CommonLib;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.ScadaTestTool
{
    class WriteStringModel : ObservableObject
    {
        private string _RegName;
        [AutoViewProperty("寄存器")]
        [ReadOnly(true)]
        public string RegName
        {
            get => _RegName;
            set => Set(ref _RegName, value, nameof(RegName));
        }

        private string _CurrentValue;
        [AutoViewProperty("当前值")]
        [ReadOnly(true)]
        public string CurrentValue
        {
            get => _CurrentValue;
            set { if (Set(ref _CurrentValue, value, nameof(CurrentValue))) OnPropertyChanged(nameof(CurrentValueHex)); }
        }

        [AutoViewProperty("当前值")]
        [ReadOnly(true)]
        public string CurrentValueHex
        {
            get => CurrentValue;
        }

        /// <summary>
        /// Starts as an empty string rather than null, so NewValueHex is empty, not null, until
        /// something else is assigned.
        /// </summary>
        private string _NewValue="";
        [AutoViewProperty("写入值")]
        [StringLength(16)]
        public string NewValue
        {
            get => _NewValue;
            set { if (Set(ref _NewValue, value, nameof(NewValue))) OnPropertyChanged(nameof(NewValueHex)); }
        }

        [AutoViewProperty("写入值(HEX)")]
        [ReadOnly(true)]
        public string NewValueHex
        {
            get => NewValue;
        }
    }
}
