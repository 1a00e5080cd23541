using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SCADA.Comm
{
    /// <summary>
    /// Socket 辅助方法
    /// </summary>
    public static class SocketEx
    {
        /// <summary>
        /// 关闭并释放Socket,可传入null
        /// </summary>
        public static void SafeClose(Socket socket)
        {
            if (socket == null)
                return;
            try
            {
                if (socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
            }
            catch (Exception)
            {
            }
            try
            {
                socket.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Socket 是否处于连接状态
        /// </summary>
        public static bool IsConnected(Socket socket)
        {
            return socket != null && socket.Connected;
        }

        /// <summary>
        /// 本机端口是否已被TCP/UDP监听占用
        /// </summary>
        public static bool PortIsUsed(this int port)
        {
            try
            {
                var properties = IPGlobalProperties.GetIPGlobalProperties();
                if (properties.GetActiveTcpListeners().Any(t => t.Port == port))
                    return true;
                if (properties.GetActiveUdpListeners().Any(t => t.Port == port))
                    return true;
                return false;
            }
            catch (Exception)
            {
                // Mono may not list listeners on every platform; a bind attempt decides then.
                try
                {
                    var listener = new TcpListener(System.Net.IPAddress.Any, port);
                    listener.Start();
                    listener.Stop();
                    return false;
                }
                catch (SocketException)
                {
                    return true;
                }
            }
        }
    }
}
