/*
 * Chooses which comm config subclass to create when Newtonsoft reads a BaseCommConfig; the base
 * converter then fills in the fields. If CommType is present, its full type name picks the class.
 * If it is absent, the presence of a characteristic property does. When nothing matches, the
 * result is null.
 */
using SCADA.Comm;
using Newtonsoft.Json.Linq;
using System;
using SCADA.CommConfig;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine;

namespace SCADA_DAQ.Plugin.Machine.CommConfig
{
    public class JsonCommConfigConverter : JsonCreationConverter<BaseCommConfig>
    {
        protected override BaseCommConfig Create(Type objectType, JObject jsonObject)
        {
            // A CommType that matches no case leaves the switch and returns null. In that case the
            // property checks below are never tried.
            if (jsonObject["CommType"]?.Value<string>() is string commtype && commtype != null)
            {
                switch (commtype)
                {
                    case "SCADA.Comm.TcpComm":
                    case "SCADA.Comm.TcpServerComm":
                    case "SCADA.Comm.UdpComm":
                    // The RPC and memory channels use the same config class as the TCP channels.
                    case "SCADA_DAQ.Plugin.Machine.Comm.RpcComm":
                    case "SCADA_DAQ.Plugin.Machine.Comm.MemoryComm":
                        return new TCPCommConfig();
                    case "SCADA.Comm.VirtualComm":
                        return new TCPCommConfig();
                    case "SCADA.Comm.SerialComm":
                        return new SerialCommConfig();
                    case "SCADA.Comm.OpcUaComm":
                        return new OpcUaCommConfig();
                    case "SCADA.Comm.OpcDaComm":
                        return new OpcDaCommConfig();
                    case "SCADA.Comm.HttpComm":
                        return new HttpCommConfig();
                    // FolderComm's name comes from typeof at run time, not a constant, so it needs
                    // a when guard instead of a case label.
                    case string folderType when folderType == typeof(FolderComm).FullName:
                        return new FolderCommConfig();
                }
            }
            else
            {
                // Order decides ties: JSON with both PortName and IPAddress becomes a
                // SerialCommConfig.
                if (jsonObject["PortName"] != null)
                    return new SerialCommConfig();
                if (jsonObject["IPAddress"] != null)
                    return new TCPCommConfig();
                if (jsonObject["UaLoginModel"] != null)
                    return new OpcUaCommConfig();
                if (jsonObject["CLSID"] != null)
                    return new OpcDaCommConfig();
            }
            return default;
        }
    }
}
