using SCADA.OpcUa;
using System.Collections.Generic;
using System.ComponentModel;

namespace SCADA.Comm
{
    /// <summary>
    /// OPC UA通信: carries the OpcUaConfig an OpcUaDevice connects with; the device's own client
    /// does the traffic, so sending is a no-op and the route is always OK.
    /// </summary>
    [DisplayName("OpcUa通信")]
    [Description("采用OpcUa通信通道")]
    public class OpcUaComm : BaseComm
    {
        public OpcUaComm()
            : this(new OpcUaConfig())
        {
        }

        public OpcUaComm(OpcUaConfig config)
        {
            this.UaConfing = config;
            this.CommInfo = config?.UAUrl;
            this.CommType = nameof(OpcUaComm).Replace("Comm", string.Empty);
        }

        /// <summary>
        /// Ua连接配置
        /// </summary>
        public OpcUaConfig UaConfing { get; set; }

        public override void Pause()
        {
        }

        public override void Resume()
        {
        }

        public override bool RouteOK()
        {
            return true;
        }

        public override bool SendBytes(IEnumerable<byte> bytes)
        {
            return true;
        }
    }
}
