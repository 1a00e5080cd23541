/*
 * Bit variant of WriteWordModel: it overrides NewValue with its own backing field and, through the
 * Range attribute, accepts only 0 or 1 as the value to write.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.ScadaTestTool
{
    /// <summary>
    /// Bit类型
    /// </summary>
    class WriteBitModel: WriteWordModel
    {
        private int _NewValue;
        /// <summary>
        /// 新值
        /// </summary>
        [SCADA.CommonLib.AutoViewProperty("写入值(bool)", DisplayIndex = 3)]
        [Range(0, 1)]
        public override int NewValue { get => _NewValue; set { if (value != _NewValue) { _NewValue = value; OnPropertyChanged(nameof(NewValue)); } } }
    }
}
