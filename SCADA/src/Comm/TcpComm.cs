using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;

namespace SCADA.Comm
{
    /// <summary>
    /// TCP客户端通信
    /// </summary>
    [DisplayName("TCP通信")]
    [Description("采用TCP客户端连接设备")]
    public class TcpComm : BaseSocketComm
    {
        public TcpComm(NetConfig netConfig)
            : base(netConfig, ProtocolType.Tcp)
        {
            this.CommType = "Tcp";
        }

        /// <summary>
        /// 连接远程地址,超时为 RespondTimeOut 与 3 秒中较大者
        /// </summary>
        protected override Socket GetNewSocket()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            try
            {
                if (this.NetConfig.LocalPort != 0)
                {
                    socket.Bind(new IPEndPoint(System.Net.IPAddress.Any, this.NetConfig.LocalPort));
                }
                var result = socket.BeginConnect(System.Net.IPAddress.Parse(this.IPAddress), this.Port, null, null);
                if (result.AsyncWaitHandle.WaitOne(Math.Max(RespondTimeOut, 3000)))
                {
                    socket.EndConnect(result);
                    if (socket.Connected)
                        return socket;
                }
            }
            catch (Exception)
            {
                // A refused or failed connect ends as a null socket below and is retried by the caller.
            }
            SocketEx.SafeClose(socket);
            return null;
        }
    }
}
