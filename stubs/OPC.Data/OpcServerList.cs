// Stand-in for the OPC DA server enumeration (OpcEnum over COM) that the device configuration's
// "枚举服务器" button calls. COM/DCOM does not exist here: the servers are the in-process ones
// (InProcessOpcServer) and only this machine is searched (an empty host, localhost or 127.0.0.1);
// the in-process servers answer as DA 2.0 servers, the DA 1.0 and 3.0 lists are empty.
using OPC.Data;
using System;
using System.Linq;

namespace SCADA.OpcDa
{
    /// <summary>
    /// One enumerated OPC DA server: its ProgID and CLSID (the ProgID when it is written as a GUID).
    /// </summary>
    public class OPCServerInfo
    {
        public string ServerName { get; set; }

        public Guid ClsID { get; set; }

        public override string ToString() => ServerName;
    }

    public class OpcServerList
    {
        public void ListAllData10(string host, out OPCServerInfo[] serverInfos)
        {
            serverInfos = List(host, false);
        }

        public void ListAllData20(string host, out OPCServerInfo[] serverInfos)
        {
            serverInfos = List(host, true);
        }

        public void ListAllData30(string host, out OPCServerInfo[] serverInfos)
        {
            serverInfos = List(host, false);
        }

        private static OPCServerInfo[] List(string host, bool inProcessVersion)
        {
            if (!string.IsNullOrEmpty(host) && host != "localhost" && host != "127.0.0.1" && host != "."
                && !string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException($"{host}: 远程 OPC 服务器枚举需要 DCOM,本机不可用");
            }
            if (!inProcessVersion)
            {
                return new OPCServerInfo[0];
            }
            return InProcessOpcServer.ServerNames.Select(t => new OPCServerInfo
            {
                ServerName = t,
                ClsID = Guid.TryParse(t, out var clsid) ? clsid : Guid.Empty
            }).ToArray();
        }
    }
}
