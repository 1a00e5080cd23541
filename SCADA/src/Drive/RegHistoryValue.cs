/*
 * Records one register value change as a timestamp plus old and new nullable integers, labelled
 * through DisplayName attributes; each setter stores and notifies only when the value actually
 * changes.
 */
using System;
using System.ComponentModel;

namespace SCADA.Drive
{
    public class RegHistoryValue : BaseNotifyPropertyChanged
    {
        private DateTime _TimeSanp;
        /// <summary>
        /// ReadOnly(true) only affects designer and property-grid editing; code can still assign
        /// through the public setter.
        /// </summary>
        [DisplayName("时间戳")]
        [ReadOnly(true)]
        public DateTime TimeStamp
        {
            get
            {
                return _TimeSanp;
            }
            set
            {
                if (value != _TimeSanp)
                {
                    _TimeSanp = value;
                    OnPropertyChanged(nameof(TimeStamp));
                }
            }
        }
        private int? _OldValue;
        [DisplayName("旧值")]
        [ReadOnly(true)]
        public int? OldValue
        {
            get
            {
                return _OldValue;
            }
            set
            {
                // Lifted int? comparison treats two nulls as equal but null and 0 as different, so
                // clearing a value from 0 to null raises a notification.
                if (value != _OldValue)
                {
                    _OldValue = value;
                    OnPropertyChanged(nameof(OldValue));
                }
            }
        }
        private int? _NewValue;
        [DisplayName("新值")]
        [ReadOnly(true)]
        public int? NewValue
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
                }
            }
        }
    }
}
