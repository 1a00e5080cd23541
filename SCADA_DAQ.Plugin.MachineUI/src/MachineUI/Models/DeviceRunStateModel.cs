/*
 * Describes device run-state records and the form used to search them. DeviceRunStateModel maps
 * each property to a database column through Column attributes and notifies bound views when a
 * value changes. DeviceRunStateQueryModel targets the Base_DeviceStateResume table in Env.AlarmDB.
 * Several of its Query column names are built from DeviceRunStateModel property names plus the
 * same type suffix, so the filter columns line up with the record's columns.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using System;
using System.Linq;

namespace SCADA_DAQ.Plugin.MachineUI.Models
{
    /// <summary>
    /// 设备运行状态记录
    /// </summary>
    public class DeviceRunStateModel : ObservableObject
    {
        /// <summary>
        /// 设备Id
        /// </summary>
        [AutoViewProperty("设备")]
        [Column("Device_Str")]
        public string Device
        {
            // Stored in Device_Str. The query form's Device filter builds that column name from
            // this property's name, so renaming the property changes the filtered column too.
            get { return _Device; }
            set
            {
                if (value != _Device)
                {
                    _Device = value;
                    OnPropertyChanged("Device");
                }
            }
        }
        private string _Device;

        /// <summary>
        /// 当前状态
        /// </summary>
        [AutoViewProperty("状态")]
        [Column("StateCode_Int")]
        public DeviceRunState DeviceRunState
        {
            get { return _DeviceRunState; }
            set
            {
                if (value != _DeviceRunState)
                {
                    _DeviceRunState = value;
                    OnPropertyChanged("DeviceRunState");
                }
            }
        }
        private DeviceRunState _DeviceRunState;

        /// <summary>
        /// 开始时间
        /// </summary>
        [AutoViewProperty("开始时间")]
        [Column("StartTime_Dt")]
        public DateTime StartTime
        {
            get { return _StartTime; }
            set
            {
                if (value != _StartTime)
                {
                    _StartTime = value;
                    OnPropertyChanged("StartTime");
                }
            }
        }
        private DateTime _StartTime;

        /// <summary>
        /// 结束时间
        /// </summary>
        [AutoViewProperty("结束时间")]
        [Column("EndTime_Dt")]
        public DateTime? EndTime
        {
            // Nullable, unlike StartTime, so a record can be held without an end time.
            get { return _EndTime; }
            set
            {
                if (value != _EndTime)
                {
                    _EndTime = value;
                    OnPropertyChanged("EndTime");
                }
            }
        }
        private DateTime? _EndTime;

        /// <summary>
        /// 持续时间字符串
        /// </summary>
        [AutoViewProperty("持续时间")]
        [Column("Duration_Str")]
        public string DurationStr
        {
            get { return _DurationStr; }
            set
            {
                if (value != _DurationStr)
                {
                    _DurationStr = value;
                    OnPropertyChanged("DurationStr");
                }
            }
        }
        private string _DurationStr;

        /// <summary>
        /// 持续时间，s
        /// </summary>
        [AutoViewProperty("持续时间(S)")]
        [Column("Duration_Int")]
        public int Duration
        {
            // Duration and DurationStr are separate stored columns, and nothing in this class
            // derives one from the other, so each has to be set on its own.
            get { return _Duration; }
            set
            {
                if (value != _Duration)
                {
                    _Duration = value;
                    OnPropertyChanged("Duration");
                }
            }
        }
        private int _Duration;

        /// <summary>
        /// 备注
        /// </summary>
        [AutoViewProperty("备注")]
        [Column("Remark_Str")]
        public string Remark
        {
            get { return _Remark; }
            set
            {
                if (value != _Remark)
                {
                    _Remark = value;
                    OnPropertyChanged("Remark");
                }
            }
        }
        private string _Remark;
    }

    /// <summary>
    /// 设备运行状态记录
    /// </summary>
    public class DeviceRunStateQueryModel : BaseQuery
    {
        public DeviceRunStateQueryModel() : base(Env.AlarmDB, "Base_DeviceStateResume")
        {
        }

        /// <summary>
        /// The column name resolves to "StartTime_Dt", which matches the Column attribute on
        /// DeviceRunStateModel.StartTime. The range starts on the All interval.
        /// </summary>
        [AutoViewProperty("开始时间", Icon = "CalendarRange")]
        [Query(nameof(DeviceRunStateModel.StartTime) + "_Dt", QueryOperator.Equal)]
        public DateRange StartTime { get; set; } = new DateRange(Env.Schedual)
        {
            TimeInterval = DateRangeInterval.All
        };

        /// <summary>
        /// 设备Id
        /// </summary>
        [AutoViewProperty("设备", Icon = "CellphoneLink")]
        [Query(nameof(DeviceRunStateModel.Device) + "_Str", QueryOperator.Like)]
        public string Device
        {
            // Resolves to "Device_Str" and is compared with Like, while the state filter below is
            // an exact Equal on StateCode_Int.
            get { return _Device; }
            set
            {
                if (value != _Device)
                {
                    _Device = value;
                    OnPropertyChanged("Device");
                }
            }
        }
        private string _Device;

        /// <summary>
        /// 当前状态
        /// </summary>
        [AutoViewProperty("状态", Icon = "StateMachine")]
        [Query("StateCode_Int", QueryOperator.Equal)]
        public DeviceRunState? RunState
        {
            // Nullable, so the form can hold no chosen state. When a state is set, it is compared
            // against StateCode_Int, the same column that DeviceRunStateModel.DeviceRunState maps
            // to.
            get { return _RunState; }
            set
            {
                if (value != _RunState)
                {
                    _RunState = value;
                    OnPropertyChanged("RunState");
                }
            }
        }
        private DeviceRunState? _RunState;
    }
}
