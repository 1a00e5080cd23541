using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;

namespace SCADA_DAQ.Plugin.Machine.DeviceStateResume
{
    public class DeviceRunStateQueryModel : BaseQuery
    {
        /// <summary>
        /// Defaults to the ThisMonth interval on Schedual.Instance, so a new query starts with a date
        /// range already set.
        /// </summary>
        [AutoViewProperty("开始时间", Icon = "CalendarRange"), Query("StartTime_Dt", QueryOperator.Equal)]
        public DateRange StartTime { get; set; } = new DateRange(Schedual.Instance) { TimeInterval = DateRangeInterval.ThisMonth };

        /// <summary>
        /// 设备编码
        /// </summary>
        [AutoViewProperty("设备", Icon = "CellphoneLink"), Query("DeviceId_Str", QueryOperator.Like)]
        public string Device
        {
            // Like on DeviceId_Str, so part of an id matches. RunState is nullable and
            // compared with Equal against StateCode_Int.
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
        /// 设备状态
        /// </summary>
        [AutoViewProperty("状态", Icon = "StateMachine"), Query("StateCode_Int", QueryOperator.Equal)]
        public DeviceRunState? RunState
        {
            get => _RunState; set
            {
                if (value != _RunState)
                {
                    _RunState = value;
                    OnPropertyChanged(nameof(RunState));
                }
            }
        }
        private DeviceRunState? _RunState;
    }
}
