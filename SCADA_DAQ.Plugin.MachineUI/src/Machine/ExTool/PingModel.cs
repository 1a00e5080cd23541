/*
 * Holds one ping target's address and outcome as a bindable row, raising a change notification
 * from each setter only when the value actually differs. The scan form creates one per host
 * address, binds it to both a grid row and a status label, and fills in the result from a
 * background worker. Null status and time mean the host has not been pinged yet.
 */
using MahApps.Metro.IconPacks;
using SCADA.CommonLib;
using SCADA.CommonCtrl.WpfControl;
using System.Net.NetworkInformation;

namespace SCADA_DAQ.Plugin.Machine.ExTool
{
    class PingModel : ObservableObject
    {
        private string _IpAddress;
        private string _HostName;
        /// <summary>
        /// Null until a reply comes back; then true on success and false on any other status, which
        /// the scan form counts separately.
        /// </summary>
        private bool? _IsConnectOK;
        /// <summary>
        /// Set only on a successful reply, so it stays null for hosts that fail; TTL likewise keeps
        /// its default of 0.
        /// </summary>
        private int? _Time;
        private int _TTL;

        /// <summary>
        /// IP地址
        /// </summary>
        [AutoViewProperty("IP地址")]
        public string IpAddress { get => _IpAddress; set { if (value != _IpAddress) { _IpAddress = value; OnPropertyChanged(nameof(IpAddress)); } } }

        /// <summary>
        /// 主机
        /// </summary>
        [AutoViewProperty("主机名称")]
        public string HostName { get => _HostName; set { if (value != _HostName) { _HostName = value; OnPropertyChanged(nameof(HostName)); } } }

        /// <summary>
        /// 是否连通
        /// </summary>
        [AutoViewProperty("状态")]
        public bool? IsConnectOK { get => _IsConnectOK; set { if (value != _IsConnectOK) { _IsConnectOK = value; OnPropertyChanged(nameof(IsConnectOK)); } } }

        /// <summary>
        /// 时间
        /// </summary>
        [AutoViewProperty("时间")]
        public int? Time { get => _Time; set { if (value != _Time) { _Time = value; OnPropertyChanged(nameof(Time)); } } }

        /// <summary>
        /// TTL
        /// </summary>
        [AutoViewProperty("TTL")]
        public int TTL { get => _TTL; set { if (value != _TTL) { _TTL = value; OnPropertyChanged(nameof(TTL)); } } }
    }
}
