/*
 * Row shape for a device run-state log. ColumnAttribute binds each property to a column, and
 * AutoViewProperty sets the label it is shown under. It maps the same column names as
 * DeviceRunStateModel but exposes the state code as the DeviceRunState enum instead of an int. It
 * also names the start time StartTime rather than CreateDate. Each setter raises OnPropertyChanged
 * only when the value differs from its backing field.
 */
using SCADA.CommonLib;
using System;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.Machine.DeviceStateResume
{
    public class DeviceRunStateLogModel : ObservableObject
    {
        /// <summary>
        /// 设备
        /// </summary>
        [AutoViewProperty("设备"), ColumnAttribute("DeviceId_Str")]
        public string Device
        {
            get => _Device;
            set
            {
                if (value != _Device)
                {
                    _Device = value;
                    OnPropertyChanged(nameof(Device));
                }
            }
        }
        private string _Device;

        /// <summary>
        /// 设备运行状态
        /// </summary>
        [AutoViewProperty("状态"), ColumnAttribute("StateCode_Int")]
        public DeviceRunState DeviceRunState
        {
            get => _DeviceRunState;
            set
            {
                if (value != _DeviceRunState)
                {
                    _DeviceRunState = value;
                    OnPropertyChanged(nameof(DeviceRunState));
                }
            }
        }
        /// <summary>
        /// This state is non-nullable, unlike RunState in the query model. A row with no assigned
        /// state holds the enum's default.
        /// </summary>
        private DeviceRunState _DeviceRunState;

        /// <summary>
        /// 开始时间
        /// </summary>
        [AutoViewProperty("开始时间"), ColumnAttribute("StartTime_Dt")]
        public DateTime StartTime
        {
            get => _StartTime; set
            {
                if (value != _StartTime)
                {
                    _StartTime = value;
                    OnPropertyChanged(nameof(StartTime));
                }
            }
        }
        private DateTime _StartTime;

        /// <summary>
        /// 结束时间
        /// </summary>
        [AutoViewProperty("结束时间"), ColumnAttribute("EndTime_Dt")]
        public DateTime? EndTime
        {
            get => _EndTime; set
            {
                // EndTime is nullable. Moving between null and a time notifies, while two nulls
                // compare equal and do not.
                if (value != _EndTime)
                {
                    _EndTime = value;
                    OnPropertyChanged(nameof(EndTime));
                }
            }
        }
        private DateTime? _EndTime;


        /// <summary>
        /// 持续时间
        /// </summary>
        [AutoViewProperty("持续时间"), ColumnAttribute("Duration_Str")]
        public string DurationStr { get => _DurationStr; set { if (value != _DurationStr) { _DurationStr = value; OnPropertyChanged(nameof(DurationStr)); } } }
        /// <summary>
        /// DurationStr and Duration describe the same span, with Duration labelled in seconds.
        /// Nothing here derives one from the other.
        /// </summary>
        private string _DurationStr;

        /// <summary>
        /// 持续时间(秒)
        /// </summary>
        [AutoViewProperty("持续时间(S)"), ColumnAttribute("Duration_Int")]
        public int Duration
        {
            get => _Duration; set
            {
                if (value != _Duration)
                {
                    _Duration = value;
                    OnPropertyChanged(nameof(Duration));
                }
            }
        }
        /// <summary>
        /// Starts at 0, so a row whose duration is never set shows zero seconds.
        /// </summary>
        private int _Duration;

        /// <summary>
        /// 备注
        /// </summary>
        [AutoViewProperty("备注"), ColumnAttribute("Remark_Str")]
        public string Remark
        {
            get => _Remark; set
            {
                if (value != _Remark)
                {
                    _Remark = value;
                    OnPropertyChanged(nameof(Remark));
                }
            }
        }
        private string _Remark;
    }
}
