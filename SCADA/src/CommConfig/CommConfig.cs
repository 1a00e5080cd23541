namespace SCADA.CommConfig
{
    using System;
    using System.ComponentModel;
    using System.IO.Ports;
    using System.Xml.Serialization;
    using Newtonsoft.Json;

    /// <summary>
    /// Shared settings for every channel kind. Properties marked with DefaultValue plus
    /// DefaultValueHandling.Ignore are left out of the JSON while they hold their default, so
    /// changing one of these defaults changes how existing saved files are read back.
    /// </summary>
    public class BaseCommConfig : BaseNotifyPropertyChanged
    {
        public string CommType { get; set; }

        /// <summary>
        /// Gets or sets 通讯超时时间(ms)
        /// </summary>
        [XmlAttribute("TimeOut")]
        [DefaultValue(500)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Timeout { get; set; } = 500;

        /// <summary>
        /// Gets or sets 用于限制通讯命令发送的频率(ms)
        /// </summary>
        [DefaultValue(0)]
        [XmlAttribute]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int MinInterval { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether 是否公用当前通道
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool ShareComm { get; set; }

        /// <summary>
        /// Gets or sets 标记是否可以共享
        /// </summary>
        [DefaultValue(true)]
        [XmlAttribute]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool CanShare { get; set; } = true;
    }

    /// <summary>
    /// ItemNullValueHandling applies to items inside collections, not to these string properties,
    /// so a null Directory or FileName is still written as null.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class FolderCommConfig : BaseCommConfig
    {
        /// <summary>
        /// Gets or sets the directory.
        /// </summary>
        public string Directory { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is shared.
        /// </summary>
        public bool IsShared { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }
    }

    /// <summary>
    /// Method defaults to "POST" when a saved config does not set it. Without a JsonObject
    /// attribute, null properties here are always written out.
    /// </summary>
    public class HttpCommConfig : BaseCommConfig
    {
        /// <summary>
        /// Gets or sets the server URL.
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// Gets or sets the method.
        /// </summary>
        public string Method { get; set; } = "POST";
    }

    /// <summary>
    /// RemotePort falls back to 1883 when the JSON omits it. WorkModel and Version default to 0
    /// because no initializer is given.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class MqttCommConfig : BaseCommConfig
    {
        /// <summary>
        /// Gets or sets the remote ip address.
        /// </summary>
        public string RemoteIPAddress { get; set; }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        public int RemotePort { get; set; } = 1883;

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the topic.
        /// </summary>
        public string Topic { get; set; }

        /// <summary>
        /// Gets or sets the client identifier.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets the work model.
        /// </summary>
        public int WorkModel { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        public int Version { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class OpcDaCommConfig : BaseCommConfig
    {
        /// <summary>
        /// Gets or sets the server address.
        /// </summary>
        public string ServerAddress { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// CLSID and ProgramId have no XML or JSON default attributes, so they are written out even
        /// when empty.
        /// </summary>
        public string CLSID { get; set; }

        public string ProgramId { get; set; }
    }

    /// <summary>
    /// Serializable plus XmlRoot lets this type be stored as the element "OpcUaComm" under
    /// XmlSerializer. Each property is written as an attribute, so any value must fit into one
    /// attribute string.
    /// </summary>
    [Serializable]
    [XmlRoot("OpcUaComm")]
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class OpcUaCommConfig : BaseCommConfig
    {
        /// <summary>
        /// Gets or sets the server address.
        /// </summary>
        [XmlAttribute]
        public string ServerAddress { get; set; }

        /// <summary>
        /// 登录选项
        /// </summary>
        [XmlAttribute]
        public UaLoginModel UaLoginModel { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        [XmlAttribute]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        [XmlAttribute]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the client pfx path.
        /// </summary>
        [XmlAttribute]
        public string CertPath { get; set; }

        /// <summary>
        /// Gets or sets the client pfx key.
        /// </summary>
        [XmlAttribute]
        public string CertKey { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether output log.
        /// </summary>
        [XmlAttribute]
        public bool OutputLog { get; set; }

        /// <summary>
        /// Gets or sets the log path.
        /// </summary>
        [XmlAttribute]
        public string LogPath { get; set; }
    }

    /// <summary>
    /// The defaults are COM1, 9600 baud and 8 data bits. Parity and StopBits take the first member
    /// of their enums when left unset.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class SerialCommConfig : BaseCommConfig
    {
        /// <summary>
        /// Gets or sets the name of the port.
        /// </summary>
        public string PortName { get; set; } = "COM1";

        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        public int BaudRate { get; set; } = 9600;

        /// <summary>
        /// Gets or sets the data bits.
        /// </summary>
        public int DataBits { get; set; } = 8;

        /// <summary>
        /// Gets or sets the parity.
        /// </summary>
        public Parity Parity { get; set; }

        /// <summary>
        /// Gets or sets the stop bits.
        /// </summary>
        public StopBits StopBits { get; set; }

        /// <summary>
        /// The order is port, baud, parity, data bits, stop bits, followed by [timeout:interval].
        /// For example "COM1,9600,None,8,One[500:0]", which assumes StopBits was set to One.
        /// </summary>
        public override string ToString()
        {
            return $"{this.PortName},{this.BaudRate},{this.Parity},{this.DataBits},{this.StopBits}" +
                $"[{this.Timeout}:{this.MinInterval}]";
        }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class TCPCommConfig : BaseCommConfig
    {
        /// <summary>
        /// Gets or sets the 直连IP
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Gets or sets the 直连端口
        /// </summary>
        public int Port { get; set; }

        [DefaultValue("127.0.0.1")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string LocalIPAddress { get; set; } = "127.0.0.1";

        [DefaultValue(0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int LocalPort { get; set; }

        public override string ToString()
        {
            return $"{this.IPAddress}:{this.Port}[{this.Timeout}:{this.MinInterval}]";
        }
    }
}
