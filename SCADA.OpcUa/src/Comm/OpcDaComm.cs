using SCADA.OpcDa;
using System.Collections.Generic;
using System.ComponentModel;

namespace SCADA.Comm
{
    /// <summary>
    /// OPC DA通信: carries the OpcDaConfig an OpcDaDevice connects with; the device's own server
    /// object does the traffic, so sending is a no-op and the route is always OK.
    /// </summary>
    [DisplayName("OpcDa通信")]
    [Description("采用OpcDa通信通道")]
    public class OpcDaComm : BaseComm
    {
        public OpcDaComm()
            : this(new OpcDaConfig())
        {
        }

        public OpcDaComm(OpcDaConfig config)
        {
            this.OpcDaConfig = config;
            this.CommInfo = config?.ToString();
            this.CommType = nameof(OpcDaComm).Replace("Comm", string.Empty);
        }

        /// <summary>
        /// Da连接配置
        /// </summary>
        public OpcDaConfig OpcDaConfig { get; set; }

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
