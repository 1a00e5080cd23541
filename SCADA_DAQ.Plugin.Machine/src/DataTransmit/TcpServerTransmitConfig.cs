/*
 * Settings for a listening TCP channel; CreateComm builds the TcpServer from LocalPort only, and
 * ToString gives the IP, port, timeout and keep-alive.
 */
namespace SCADA_DAQ.Plugin.Machine.DataTransmit
{
    /// <summary>
    /// Tcp服务端转发设置类
    /// </summary>
    public class TcpServerTransmitConfig : BaseDataTransmitCom
    {
        public string IpAddress { get; set; }
        public int LocalPort { get; set; }
        public int KeepAlive { get; set; }
        public override string ToString()
        {
            return $"IP:{IpAddress},L:{LocalPort},T:{Timeout},K:{KeepAlive}";
        }
    }
}
