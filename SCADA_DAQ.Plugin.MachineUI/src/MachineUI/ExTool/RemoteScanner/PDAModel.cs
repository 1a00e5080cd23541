/*
 * Observable row describing one discovered PDA: its address, OS version, tag, app name and
 * version, start time, connection state and a message. Every notifying setter goes through Set, so
 * grid or form bindings refresh. The AutoViewProperty metadata labels the displayed fields and
 * marks the app, version, start-time and message fields read-only. The scan-reader screen builds
 * these rows from network-scan replies, filling in the host, tag, OS, app and start time.
 */
using SCADA.CommonCtrl;
using SCADA.CommonLib;
using System;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.RemoteScanner
{
    public class PDAModel : ObservableObject
    {
        /// <summary>
        /// Plain auto-property that raises no change notification, so bindings do not see later
        /// assignments to it.
        /// </summary>
        public bool IsReadOnly { get; set; }

        private long _ID;
        public long ID
        {
            get => _ID;
            set => Set(ref _ID, value, nameof(ID));
        }

        private string _Host;

        [AutoViewProperty("设备IP", Icon = "Material.MapMarkerOutline")]
        public string Host { get => _Host; set => Set(ref _Host, value, nameof(Host)); }

        private string _OSVersion;

        /// <summary>
        /// 操作系统版本
        /// </summary>
        [AutoViewProperty("操作系统版本", Icon = "Material.MapMarkerOutline")]
        public string OSVersion
        {
            get => _OSVersion;
            set => Set(ref _OSVersion, value, nameof(OSVersion));
        }

        /// <summary>
        /// Carries no AutoViewProperty attribute, unlike the labelled fields.
        /// </summary>
        private ConnectStates _ConnectStates;

        public ConnectStates ConnectStates
        {
            get => _ConnectStates;
            set => Set(ref _ConnectStates, value, nameof(ConnectStates));
        }

        /// <summary>
        /// The tag is the one field explicitly marked editable; the Column attribute gives it the
        /// name ComputerTag_Str.
        /// </summary>
        private string _ComputerTag;
        [AutoViewProperty("设备标签", IsReadOnly = false)]
        [Column("ComputerTag_Str")]
        public string ComputerTag
        {
            get => _ComputerTag;
            set => Set(ref _ComputerTag, value, nameof(ComputerTag));
        }

        private string _AppName;
        [AutoViewProperty("应用名称", IsReadOnly = true)]
        public string AppName
        {
            get => _AppName;
            set => Set(ref _AppName, value, nameof(AppName));
        }

        private string _AppVersion;
        [AutoViewProperty("软件版本", IsReadOnly = true)]
        public string AppVersion
        {
            get => _AppVersion;
            set => Set(ref _AppVersion, value, nameof(AppVersion));
        }

        /// <summary>
        /// Nullable, so a device that reported no start time has no value here.
        /// </summary>
        private DateTime? _StartTime;
        [AutoViewProperty("启动时间", IsReadOnly = true)]
        public DateTime? StartTime
        {
            get => _StartTime;
            set => Set(ref _StartTime, value, nameof(StartTime));
        }

        private string _Message;

        [AutoViewProperty("消息", IsReadOnly = true)]
        public string Message { get => _Message; set => Set(ref _Message, value, nameof(Message)); }
    }
}
