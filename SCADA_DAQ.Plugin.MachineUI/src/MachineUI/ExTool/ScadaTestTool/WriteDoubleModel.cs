/*
 * Row model for writing a double-precision register. The register name and current value are
 * display-only, and NewValue is the value the user enters. Each hex property is recomputed from
 * its number on every read, so each setter raises a second notification for its hex companion to
 * keep that column current.
 */
using System;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.ScadaTestTool
{
    class WriteDoubleModel : SCADA.CommonLib.ObservableObject
    {
        private string _RegName;
        /// <summary>
        /// 寄存器地址
        /// </summary>
        [SCADA.CommonLib.AutoViewProperty("寄存器", DisplayIndex = 0)]
        [System.ComponentModel.ReadOnly(true)]
        public string RegName { get => _RegName; set { if (value != _RegName) { _RegName = value; OnPropertyChanged(nameof(RegName)); } } }

        private double _CurrentValue;
        /// <summary>
        /// 当前值
        /// </summary>
        [SCADA.CommonLib.AutoViewProperty("当前值", DisplayIndex = 1)]
        [System.ComponentModel.ReadOnly(true)]
        public double CurrentValue { get => _CurrentValue; set { if (value != _CurrentValue) { _CurrentValue = value; OnPropertyChanged(nameof(CurrentValue)); OnPropertyChanged(nameof(CurrentValueHex)); } } }
        /// <summary>
        /// 当前值
        /// </summary>
        [SCADA.CommonLib.AutoViewProperty("当前值(HEX)", DisplayIndex = 2)]
        [System.ComponentModel.ReadOnly(true)]
        public string CurrentValueHex => BitConverter.DoubleToInt64Bits(CurrentValue).ToString("X16");

        private double _NewValue;
        /// <summary>
        /// 新值
        /// </summary>
        [SCADA.CommonLib.AutoViewProperty("写入值(Double)", DisplayIndex = 3)]
        public double NewValue { get => _NewValue; set { if (value != _NewValue) { _NewValue = value; OnPropertyChanged(nameof(NewValue)); OnPropertyChanged(nameof(NewValueHex)); } } }
        /// <summary>
        /// 新值
        /// </summary>
        [SCADA.CommonLib.AutoViewProperty("写入值(HEX)", DisplayIndex = 4)]
        [System.ComponentModel.ReadOnly(true)]
        public string NewValueHex => BitConverter.DoubleToInt64Bits(NewValue).ToString("X16");
    }
}
