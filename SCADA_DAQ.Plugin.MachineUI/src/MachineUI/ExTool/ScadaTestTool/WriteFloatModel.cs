/*
 * Row model for writing a single-precision register, laid out like the double version but with the
 * hex column ahead of the decimal one. Each hex string is derived on every read from the float's
 * four bytes. The CurrentValue and NewValue setters notify their hex companions so both columns
 * stay in step.
 */
using System;
using System.Text;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.ScadaTestTool
{
    class WriteFloatModel : SCADA.CommonLib.ObservableObject
    {
        private string _RegName;
        /// <summary>
        /// 寄存器地址
        /// </summary>
        [SCADA.CommonLib.AutoViewProperty("寄存器",DisplayIndex =0)]
        [System.ComponentModel.ReadOnly(true)]
        public string RegName{ get => _RegName; set { if(value!=_RegName) {_RegName=value;OnPropertyChanged(nameof(RegName)); } } }
        /// <summary>
        /// 当前值
        /// </summary>
        [SCADA.CommonLib.AutoViewProperty("当前值(HEX)", DisplayIndex = 1)]
        [System.ComponentModel.ReadOnly(true)]
        public string CurrentValueHex => BitConverter.ToInt32(BitConverter.GetBytes(CurrentValue),0).ToString("X8");
        
        private float _CurrentValue;
        /// <summary>
        /// 当前值
        /// </summary>
        [SCADA.CommonLib.AutoViewProperty("当前值",DisplayIndex =2)]
        [System.ComponentModel.ReadOnly(true)]
        public float CurrentValue { get => _CurrentValue; set { if(value!=_CurrentValue) {_CurrentValue=value;OnPropertyChanged(nameof(CurrentValue));OnPropertyChanged(nameof(CurrentValueHex)); } } }
        
        private float _NewValue;
        /// <summary>
        /// 新值
        /// </summary>
        [SCADA.CommonLib.AutoViewProperty("写入值(Float)", DisplayIndex = 3)]
        public float NewValue { get => _NewValue; set { if(value!=_NewValue) {_NewValue=value;OnPropertyChanged(nameof(NewValue)); OnPropertyChanged(nameof(NewValueHex));  } } }
        /// <summary>
        /// 新值
        /// </summary>
        [SCADA.CommonLib.AutoViewProperty("写入值(HEX)", DisplayIndex = 4)]
        [System.ComponentModel.ReadOnly(true)]
        public string NewValueHex => BitConverter.ToInt32(BitConverter.GetBytes(NewValue),0).ToString("X8");
    }
}
