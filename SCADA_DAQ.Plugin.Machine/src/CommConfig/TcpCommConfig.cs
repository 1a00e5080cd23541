/*
 * TCP settings stored as XML attributes under a TcpComm root: the remote address and port plus a
 * local address and port, with both ports defaulting to 0.
 */
using System;
using SCADA.CommConfig;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.Machine.CommConfig
{
    [Serializable]
    [XmlRoot("TcpComm")]
    public class TcpCommConfig : BaseCommConfig
    {

        [XmlAttribute]
        public string IPAddress { get; set; }
        [XmlAttribute]
        public int Port { get; set; }

        [XmlAttribute]
        public string LocalIPAddress { get; set; }
        [XmlAttribute]
        public int LocalPort { get; set; }

    }
}
