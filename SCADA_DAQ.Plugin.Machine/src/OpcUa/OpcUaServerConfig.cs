/*
 * Plain server settings, built by ToOpcUAServerConfig and handed to CreateServerInstance.
 */
namespace SCADA_DAQ.Plugin.Machine.OpcUa
{
    public class OpcUAServerConfig
    {
        public string ServerName { get; set; } = "OpcUAServer";
        public int Port { get; set; } = 4840;
        public bool OutPutDebugLog { get; set; }
    }
}
