/*
 * Word-write row widened to 32 bits: NewValue is declared over the whole int range. The base
 * NewValueHex reads the overridden value, and since X4 is only a minimum width, large values show
 * more digits.
 */
using SCADA.CommonLib;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.ScadaTestTool
{
    class WriteInt32Model : WriteWordModel
    {
        private int _NewValue;

        [AutoViewProperty("写入值(int32)", DisplayIndex = 3)]
        [Range(-2147483648, 2147483647)]
        public override int NewValue { get => _NewValue; set { if (Set(ref _NewValue, value, nameof(NewValue))) OnPropertyChanged(nameof(NewValueHex)); } }
    }
}
