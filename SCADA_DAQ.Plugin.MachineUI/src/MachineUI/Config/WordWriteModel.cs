/*
 * Item model for the word write screen: one register's name, its current value and the value to
 * write, which is declared in the range 0 to 0xFFFF. Each value is also shown in hexadecimal. The
 * decimal setters raise changes for their hex counterparts, which are read-only computed strings,
 * so updating CurrentValue or editing NewValue refreshes both columns.
 */
using SCADA.CommonLib;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    /// <summary>
    /// 字写入管理界面的项模型
    /// </summary>
    class WordWriteModel : ObservableObject
    {
        private string _RegName;

        private int _CurrentValue;

        private int _NewValue;

        [AutoViewProperty("寄存器")]
        [System.ComponentModel.ReadOnly(true)]
        public string RegName
        {
            get
            {
                return _RegName;
            }
            set
            {
                if (value != _RegName)
                {
                    _RegName = value;
                    OnPropertyChanged(nameof(RegName));
                }
            }
        }
        [AutoViewProperty("当前值")]
        [System.ComponentModel.ReadOnly(true)]
        public int CurrentValue
        {
            get
            {
                return _CurrentValue;
            }
            set
            {
                if (value != _CurrentValue)
                {
                    _CurrentValue = value;
                    OnPropertyChanged(nameof(CurrentValue));
                    // CurrentValueHex has no setter, so its change is raised here.
                    OnPropertyChanged(nameof(CurrentValueHex));

                }
            }
        }

        [AutoViewProperty("当前值(HEX)")]
        [System.ComponentModel.ReadOnly(true)]
        public string CurrentValueHex
        {
            get
            {
                // Four uppercase hex digits, zero-padded: 255 gives 00FF and 4660 gives 1234.
                // Values above 0xFFFF produce more digits, and negatives give their 8-digit two's
                // complement, e.g. -1 gives FFFFFFFF.
                return CurrentValue.ToString("X4");
            }
        }

        /// <summary>
        /// The range of 0 to 0xFFFF is only declared for validation; the setter stores any int.
        /// </summary>
        [AutoViewProperty("写入值")]
        [Range(0, 0xffff)]
        public int NewValue
        {
            get
            {
                return _NewValue;
            }
            set
            {
                if (value != _NewValue)
                {
                    _NewValue = value;
                    OnPropertyChanged(nameof(NewValue));
                    OnPropertyChanged(nameof(NewValueHex));
                }
            }
        }


        [AutoViewProperty("写入值(HEX)")]
        [System.ComponentModel.ReadOnly(true)]
        public string NewValueHex
        {
            get
            {

                // Uses the same X4 formatting as CurrentValueHex, e.g. 65535 gives FFFF.
                return NewValue.ToString("X4");
            }
        }
    }








}
