/*
 * UDP channel settings, identical to TcpTransmitConfig and read through it.
 */
namespace SCADA_DAQ.Plugin.Machine.DataTransmit
{
    public class UdpTransmitConfig : TcpTransmitConfig
    {
    }
}
