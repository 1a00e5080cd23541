/*
 * Serial port settings for a transmit channel, copied into a SerialPort by CreateComm. Defaults
 * are COM1, 9600 baud, 8 data bits and one stop bit, and Parity defaults to Parity.None.
 */
using System.IO.Ports;

namespace SCADA_DAQ.Plugin.Machine.DataTransmit
{
    /// <summary>
    /// 串口数据转发参数设置类
    /// </summary>
    public class SerialTransmitConfig : BaseDataTransmitCom
    {
        public string PortName { get; set; } = "COM1";
        public int BaudRate { get; set; } = 9600;
        public int DataBits { get; set; } = 8;
        public StopBits StopBits { get; set; } = StopBits.One;
        public Parity Parity { get; set; }
        public override string ToString()
        {
            return $"{PortName},{BaudRate},{Parity},{DataBits},{StopBits},T:{Timeout} ";
        }
    }
}
