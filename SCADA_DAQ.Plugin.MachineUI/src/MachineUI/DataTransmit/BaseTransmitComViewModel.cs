/*
 * Abstract observable base for transmit settings. It holds an idle-disconnect timeout in seconds,
 * declared in the range 10 to 7200 and serialized as an XML attribute. Subclasses must implement
 * loading their properties from a string.
 */
using SCADA.CommonLib;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.DataTransmit
{
    public abstract class BaseTransmitComViewModel : ObservableObject
    {
        /// <summary>
        /// Starts at 300 seconds, inside the declared range.
        /// </summary>
        private int _Timeout = 300;

        [AutoViewProperty("无数据断开(S)", Icon = "ClockOutline")]
        [Range(10, 7200)]
        [XmlAttribute]
        public int Timeout { get => _Timeout; set => Set(ref _Timeout, value, nameof(Timeout)); }


        /// <summary>
        /// 字符串模型更新属性值
        /// </summary>
        /// <param name="str">字符串</param>
        public abstract void UpdatePropertyByStr(string str);
    }
}
