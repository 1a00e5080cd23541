/*
 * Holds the filter fields for searching devices: group, device id, device type, description,
 * communication way and parameters, plus connection and run state. AutoViewProperty gives each
 * field the label and icon it is shown with. Every setter compares with its backing field and
 * calls OnPropertyChanged only on a change. The two state filters are nullable enums, so a query
 * can leave them unset, while the text filters hold either null or text.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.Comm;

namespace SCADA_DAQ.Plugin.Machine.Device
{
    public class MachineQuery : CommonQuery
    {
        /// <summary>
        /// The parameterless constructor does no work, so every filter starts as null.
        /// </summary>
        public MachineQuery() { }

        /// <summary>
        /// 所属分组
        /// </summary>
        [AutoViewProperty("分组", Icon = "Material.Group")]
        public string GroupName
        {
            get => _GroupName;
            set
            {
                if (value != _GroupName)
                {
                    _GroupName = value;
                    OnPropertyChanged(nameof(GroupName));
                }
            }
        }
        private string _GroupName;

        /// <summary>
        /// 设备Id
        /// </summary>
        [AutoViewProperty("设备ID", Icon = "Material.TabletCellphone")]
        public string DeviceId
        {
            get => _DeviceId;
            set
            {
                if (value != _DeviceId)
                {
                    _DeviceId = value;
                    OnPropertyChanged(nameof(DeviceId));
                }
            }
        }
        private string _DeviceId;


        /// <summary>
        /// MachineType is plain text, not a Type, so it is compared as a string like the other text
        /// filters.
        /// </summary>
        [AutoViewProperty("设备类型", Icon = "Material.GateNot")]
        public string MachineType
        {
            get => _MachineType;
            set
            {
                if (value != _MachineType)
                {
                    _MachineType = value;
                    OnPropertyChanged(nameof(MachineType));
                }
            }
        }
        private string _MachineType;

        /// <summary>
        /// 设备描述
        /// </summary>
        [AutoViewProperty("设备描述", Icon = "Material.MessageAlertOutline")]
        public string DeviceDesc
        {
            get => _DeviceDesc; set
            {
                // Here the field is written first, but string != is symmetric, so this behaves the
                // same as the other setters.
                if (_DeviceDesc != value)
                {
                    _DeviceDesc = value;

                    OnPropertyChanged(nameof(DeviceDesc));
                }
            }
        }
        private string _DeviceDesc;

        /// <summary>
        /// 通信方式
        /// </summary>
        [AutoViewProperty("通信方式", Icon = "Material.Phone")]
        public string Commway
        {
            get => _Commway;
            set
            {
                if (value != _Commway)
                {
                    _Commway = value;
                    OnPropertyChanged(nameof(Commway));
                }
            }
        }
        private string _Commway;

        /// <summary>
        /// 通信参数
        /// </summary>
        [AutoViewProperty("通信参数", Icon = "Material.KeyboardOutline")]
        public string CommPara
        {
            get => _CommPara;
            set
            {
                if (value != _CommPara)
                {
                    _CommPara = value;
                    OnPropertyChanged(nameof(CommPara));
                }
            }
        }
        private string _CommPara;

        /// <summary>
        /// 连接状态
        /// </summary>
        [AutoViewProperty("连接状态", Icon = "Material.LinkVariant")]
        public ConnectStates? ConnectState
        {
            get => _ConnectState;
            set
            {
                // This is a nullable comparison. Null against any ConnectStates value counts as a
                // change, and null against null does not. Clearing the filter from a value to null
                // therefore raises one notification.
                if (_ConnectState != value)
                {
                    _ConnectState = value;

                    OnPropertyChanged(nameof(ConnectState));
                }
            }
        }
        private ConnectStates? _ConnectState;

        /// <summary>
        /// 运行状态
        /// </summary>
        [AutoViewProperty("运行状态", Icon = "Material.RunFast")]
        public DeviceRunState? DeviceRunState
        {
            get => _DeviceRunState;
            set
            {
                // The same nullable rule as ConnectState applies: null means no run-state filter,
                // and moving between null and a value notifies once.
                if (_DeviceRunState != value)
                {
                    _DeviceRunState = value;

                    OnPropertyChanged(nameof(DeviceRunState));
                }
            }
        }
        private DeviceRunState? _DeviceRunState;
    }
}
