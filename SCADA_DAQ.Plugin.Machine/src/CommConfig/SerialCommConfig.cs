/*
 * Serial port settings stored as XML attributes under a SerialComm root, defaulting to COM1, 9600
 * baud, 8 data bits and one stop bit; Parity keeps its enum default, None.
 */
using SCADA.CommConfig;
using System;
using System.IO.Ports;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.Machine.CommConfig
{
    [Serializable]
    [XmlRoot("SerialComm")]
    public class SerialCommConfig : BaseCommConfig
    {

        [XmlAttribute]
        public string PortName { get; set; } = "COM1";
        [XmlAttribute]
        public int BaudRate { get; set; } = 9600;
        [XmlAttribute]
        public int DataBits { get; set; } = 8;
        [XmlAttribute]
        public StopBits StopBits { get; set; } = StopBits.One;
        [XmlAttribute]
        public Parity Parity { get; set; }
    }
}
