/*
 * Describes one entry in a device's state history: a name, description, time section and run
 * state. Each property raises a change notification when set to a different value.
 */
namespace SCADA.CommonLib.CommonModel
{
    /// <summary>
    /// 状态演化
    /// </summary>
    public class StateEvolution : ObservableObject
    {
        private string _Name;
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get { return _Name; } set { if (value != _Name) { _Name = value; OnPropertyChanged("Name"); } } }
        private string _Desc;
        /// <summary>
        /// 描述
        /// </summary>
        public string Desc { get { return _Desc; } set { if (value != _Desc) { _Desc = value; OnPropertyChanged("Desc"); } } }
        private SCADA.CommonLib.TimeSection _TimeSection;
        /// <summary>
        /// 时间
        /// </summary>
        public SCADA.CommonLib.TimeSection TimeSection { get { return _TimeSection; } set { if (value != _TimeSection) { _TimeSection = value; OnPropertyChanged("TimeSection"); } } }
        /// <summary>
        /// The backing field is named _DeviceState, but notifications use the property name
        /// "State", which is the name bindings must listen for.
        /// </summary>
        private DeviceRunState _DeviceState;
        /// <summary>
        /// 状态
        /// </summary>
        public DeviceRunState State { get { return _DeviceState; } set { if (value != _DeviceState) { _DeviceState = value; OnPropertyChanged("State"); } } }

    }
}
