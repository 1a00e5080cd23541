/*
 * Describes an OPC UA connection as XML attributes under an OpcUaComm root. It holds the server
 * address and a login mode that selects anonymous, user-name or certificate credentials. It can
 * also log to a path, on top of the shared base settings.
 */
using SCADA.CommonLib;
using System;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.Machine.CommConfig
{
    public enum UaLoginModel
    {
        [EnumDisplay("匿名" )]
        Anonymous,
        [EnumDisplay("用户")]
        User,
        [EnumDisplay("证书")]
        CertifiCate,
    }
    [Serializable]
    [XmlRoot("OpcUaComm")]

    public class OpcUaCommConfig : BaseCommConfig
    {
        [XmlAttribute]
        public string ServerAddress { get; set; }
        /// <summary>
        /// XmlSerializer writes this as the enum member name, so renaming a member such as
        /// CertifiCate stops older config files from loading.
        /// </summary>
        [XmlAttribute]
        public UaLoginModel UaLoginModel { get; set; }
        [XmlAttribute]
        public string UserName { get; set; }
        [XmlAttribute]
        public string Password { get; set; }
        [XmlAttribute]
        public string CertPath { get; set; }
        [XmlAttribute]
        public string CertKey { get; set; }

        [XmlAttribute]
        public bool OutputLog { get; set; }
        [XmlAttribute]
        public string LogPath { get; set; }
    }
}
