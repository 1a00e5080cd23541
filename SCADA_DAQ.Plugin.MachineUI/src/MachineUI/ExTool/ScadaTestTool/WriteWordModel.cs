/*
 * Observable row for reading and writing one 16-bit word register: a read-only name and current
 * value, an editable new value declared in the range 0 to 65535, and hex views of both. The value
 * setters re-notify the matching hex property only when Set reports a change. The virtual members
 * let WriteInt32Model override NewValue with a wider range while the hex view follows the
 * override.
 */
using SCADA.CommonLib;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.ScadaTestTool
{
    class WriteWordModel : ObservableObject
    {
        private string _RegName;
        [AutoViewProperty("寄存器", DisplayIndex = 0)]
        [ReadOnly(true)]
        public string RegName
        {
            get => _RegName;
            set => Set(ref _RegName, value, nameof(RegName));
        }

        private int _CurrentValue;
        [AutoViewProperty("当前值", DisplayIndex = 1)]
        [ReadOnly(true)]
        public virtual int CurrentValue
        {
            get => _CurrentValue;
            set { if (Set(ref _CurrentValue, value, nameof(CurrentValue))) OnPropertyChanged(nameof(CurrentValueHex)); }
        }

        [AutoViewProperty("当前值(HEX)", DisplayIndex = 2)]
        [ReadOnly(true)]
        public virtual string CurrentValueHex
        {
            // X4 pads to at least four digits: 255 shows as 00FF and 65535 as FFFF.
            get => CurrentValue.ToString("X4");
        }

        private int _NewValue;
        [AutoViewProperty("写入值", DisplayIndex = 3)]
        [Range(0, 65535)]
        public virtual int NewValue
        {
            get => _NewValue;
            set { if (Set(ref _NewValue, value, nameof(NewValue))) OnPropertyChanged(nameof(NewValueHex)); }
        }

        [AutoViewProperty("写入值(HEX)", DisplayIndex = 4)]
        [ReadOnly(true)]
        public virtual string NewValueHex
        {
            // Reads the virtual NewValue, so an overriding property supplies the value formatted
            // here.
            get => NewValue.ToString("X4");
        }
    }
}
