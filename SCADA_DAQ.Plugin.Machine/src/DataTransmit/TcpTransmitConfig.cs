/*
 * Remote and local endpoint settings for TCP client channels, which CreateComm also reads for UDP;
 * ToString gives the remote endpoint, local port and timeout.
 */
namespace SCADA_DAQ.Plugin.Machine.DataTransmit
{
    /// <summary>
    /// TCP数据转发的参数设置类
    /// </summary>
    public class TcpTransmitConfig : BaseDataTransmitCom
    {
        public string IPAddress { get; set; }
        public int Port { get; set; }
        public string LocalIPAddress { get; set; }
        public int LocalPort { get; set; }
        public override string ToString()
        {
            return $"R:{IPAddress}:{Port},L:{LocalPort},T:{Timeout}";
        }

    }
}
