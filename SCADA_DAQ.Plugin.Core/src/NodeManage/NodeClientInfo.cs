using System;

namespace SCADA_DAQ.Plugin.Core.NodeManage
{
    /// <summary>
    /// 节点(应用实例)信息:节点扫描的应答和远程调用 GetClinetInfo 的返回
    /// </summary>
    public class NodeClientInfo
    {
        public string AppName { get; set; }

        public string UidVersion { get; set; }

        public string ComputerTag { get; set; }

        public string ComputerName { get; set; }

        public string ComputerId { get; set; }

        public string ClientId { get; set; }

        public string OSLoginUserName { get; set; }

        public string OSVersion { get; set; }

        public string WWWRoot { get; set; }

        public DateTime StartTime { get; set; }

        /// <summary>
        /// 应答来自的地址,由扫描方填写
        /// </summary>
        public string IpAddress { get; set; }
    }
}
