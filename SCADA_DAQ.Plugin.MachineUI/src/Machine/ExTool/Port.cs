using MahApps.Metro.IconPacks;
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.ExTool
{
    /// <summary>
    /// One netstat row. Status is empty for UDP, and ProcessName is "-" when the PID has no running
    /// process.
    /// </summary>
    class Port
    {
        /// <summary>
        /// 协议类型
        /// </summary>
        [AutoViewProperty("协议")]
        public string Kind { get; set; }

        /// <summary>
        /// 本地地址
        /// </summary>
        [AutoViewProperty("本地地址")]
        public string LocalPoint { get; set; }

        /// <summary>
        /// 外部地址
        /// </summary>
        [AutoViewProperty("外部地址")]
        public string RemotePoint { get; set; }

        /// <summary>
        /// 协议状态
        /// </summary>
        [AutoViewProperty("状态")]
        public string Status { get; set; }

        /// <summary>
        /// 进程ID
        /// </summary>
        [AutoViewProperty("PID")]
        public int PID { get; set; }

        /// <summary>
        /// 进程名称
        /// </summary>
        [AutoViewProperty("进程名称")]
        public string ProcessName { get; set; }
    }
}
