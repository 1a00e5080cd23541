/*
 * Holds two machine-server settings as observable properties; each setter stores the new value and
 * raises a change notification through the inherited OnPropertyChanged only when the value
 * actually differs.
 */
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine
{
    public class MachineServerConfig: ObservableObject
    {
        string _DeviceFileConfigPath;
        /// <summary>
        /// 设备文件配置路径
        /// </summary>
        public string DeviceFileConfigPath
        {
            get
            {
                return _DeviceFileConfigPath;
            }
            set
            {
                // String != compares contents, so assigning an equal path, or null over null,
                // raises no notification.
                if (value != _DeviceFileConfigPath)
                {
                    _DeviceFileConfigPath = value;
                    // The name passed must match the property name exactly, or listeners watching
                    // DeviceFileConfigPath will not see the change.
                    OnPropertyChanged("DeviceFileConfigPath");
                }
            }
        }
        bool _RegNotFindNotify;
        /// <summary>
        /// 是否允许寄存器未发现通知
        /// </summary>
        public bool RegNotFindNotify
        {
            get
            {
                return _RegNotFindNotify;
            }
            set
            {
                if (value != _RegNotFindNotify)
                {
                    _RegNotFindNotify = value;
                    OnPropertyChanged("RegNotFindNotify");
                }
            }
        }
    }
}
