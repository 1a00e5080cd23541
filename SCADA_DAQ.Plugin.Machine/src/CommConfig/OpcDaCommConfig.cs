/*
 * XML-serializable OPC DA connection settings; each property is an attribute, and the base class
 * adds polling interval, timeout and comm-sharing flags that the other connection configs inherit.
 */
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.Machine.CommConfig
{
    public class BaseCommConfig
    {
        [XmlAttribute]
        public int MinInterval { get; set; }
        /// <summary>
        /// Read and written under the attribute name TimeOut; stays 5000 when the attribute is
        /// missing.
        /// </summary>
        [XmlAttribute("TimeOut")]
        public int Timeout { get; set; } = 5000;
        [XmlAttribute]
        public bool ShareComm { get; set; } = true;
        [XmlAttribute]
        public bool CanShare { get; set; } = true;

    }

    public class OpcDaCommConfig : BaseCommConfig
    {
        [XmlAttribute]
        public string ServerAddress { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string CLSID { get; set; }
        [XmlAttribute]
        public string ProgramId { get; set; }
    }
}
