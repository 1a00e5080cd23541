using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SCADA_DAQ.Plugin.Machine.CommConfig;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.Machine.DataTransmit
{
    /// <summary>
    /// 基础数据转发通信配置信息
    /// </summary>
    public class BaseDataTransmitCom
    {
        /// <summary>
        /// 通信类型
        /// </summary>
        public string CommType { get; set; }

        /// <summary>
        /// 超时时间(接收数据组包超时时间) 20200730
        /// </summary>
        [XmlAttribute("Timeout")]
        public int Timeout { get; set; } = 300;
    }
}
