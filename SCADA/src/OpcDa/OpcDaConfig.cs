/*
 * Holds the settings for reaching an OPC DA server (host, server name, class id and program id)
 * and turns them into a short text label in ToString.
 */
using System;

namespace SCADA.OpcDa
{
    /// <summary>
    /// 远端IP，不能使用localhost
    /// </summary>
    public class OpcDaConfig
    {
        /// <summary>
        /// 服务器IP地址
        /// </summary>
        public string ServerHost { get; set; }
        /// <summary>
        /// opc服务器名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// clsid
        /// </summary>
        public Guid CLSID { get; set; }
        /// <summary>
        /// 使用ProgramId连接
        /// </summary>
        public string ProgramId { get; set; }
        public override string ToString()
        {
            // The label depends on which of ServerHost and ProgramId are set. Both set gives
            // "Name,ServerHost". Only ProgramId gives "ProgramId:" plus Name. Only ServerHost
            // gives "IP: host,ProgramId:" plus Name. Neither set returns null.
            if (string.IsNullOrEmpty(ServerHost) || string.IsNullOrEmpty(ProgramId))
            {
                if (string.IsNullOrEmpty(ServerHost)&&!string.IsNullOrEmpty(ProgramId))
                {
                    return "ProgramId:"+ Name;
                } else if (string.IsNullOrEmpty(ProgramId) && !string.IsNullOrEmpty(ServerHost))
                {
                    return "IP: "+ServerHost+",ProgramId:" + Name;
                }

                return null;
            }
            return Name + "," + ServerHost;

        }
    }
}
