/*
 * Adds a single-bit write value to the word write model, with validation limiting it to 0 or 1.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    internal class BitWriteModel : WordWriteModel
    {
        /// <summary>
        /// 新值
        /// </summary>
        [DisplayName("写入值")]        
        [Range(0,1)]
        public int NewValue
        {
            get => _NewValue;
            set
            {
                // The 0-to-1 limit comes from the Range attribute; this setter stores any value
                // that differs.
                if (value != _NewValue)
                {
                    _NewValue = value;
                    OnPropertyChanged("NewValue");
                }
            }
        }
        private int _NewValue;
    }
}
