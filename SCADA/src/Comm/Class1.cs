/*
 * Provides two channels on the shared comm base. The first is a UDP channel that sends datagrams
 * and counts its traffic. The second is a virtual channel that reports itself connected and
 * accepts every send without transmitting. Every UdpComm constructor ends in the NetConfig
 * overload, which passes ProtocolType.Udp to the socket base and sets CommType; the other
 * overloads only fill NetConfig and copy ResponseInfos. GetNewSocket supplies the socket, either
 * bound to a local port or connected to the remote endpoint, and the SendBytes overloads then
 * address each datagram explicitly.
 */
namespace SCADA.Comm
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using SCADA.CommConfig;

    /// <summary>
    /// UDP通信
    /// </summary>
    [DisplayName("UDP通信")]
    [Description("采用UDP通信通道")]
    public class UdpComm : BaseSocketComm
    {
        public UdpComm(string ipAddress, int port)
            : this(new NetConfig { RemoteIPAddress = ipAddress, RemotePort = port })
        {
        }

        [Obsolete]
        public UdpComm(string ipAddress, int port, ResponseInfo responseInfo)
            : this(ipAddress, port)
        {
            this.ResponseInfos = new List<ResponseInfo> { responseInfo };
        }

        /// <summary>
        /// Passing 0 as the local port selects the connect path in GetNewSocket rather than
        /// binding.
        /// </summary>
        [Obsolete]
        public UdpComm(string ipAddress, int port, IEnumerable<ResponseInfo> responseInfos)
            : this(ipAddress, port, 0, responseInfos)
        {
        }

        [Obsolete]
        public UdpComm(string ipAddress, int port, int localport, ResponseInfo responseInfo)
            : this(new NetConfig { RemoteIPAddress = ipAddress, RemotePort = port, LocalPort = localport }, new List<ResponseInfo> { responseInfo })
        {
        }

        [Obsolete]
        public UdpComm(string ipAddress, int port, int localport, IEnumerable<ResponseInfo> responseInfos)
            : this(new NetConfig { RemoteIPAddress = ipAddress, RemotePort = port, LocalPort = localport }, responseInfos)
        {
            this.NetConfig.RemoteIPAddress = ipAddress;
            this.NetConfig.RemotePort = port;
            this.NetConfig.LocalPort = localport;
            this.ResponseInfos = responseInfos.Select(t => t).ToList();
        }

        public UdpComm(NetConfig netConfig)
            : base(netConfig, ProtocolType.Udp)
        {
            this.CommType = "Udp";
        }

        public UdpComm(NetConfig netConfig, ResponseInfo responseInfo)
            : this(netConfig)
        {
            this.ResponseInfos = new List<ResponseInfo> { responseInfo };
        }

        public UdpComm(NetConfig netConfig, IEnumerable<ResponseInfo> responseInfos)
            : this(netConfig)
        {
            // Select(...).ToList() enumerates the source once into a new list, so later changes to
            // the caller's collection do not show here. The ResponseInfo objects themselves are
            // shared, not copied.
            this.ResponseInfos = responseInfos.Select(t => t).ToList();
        }

        protected override Socket GetNewSocket()
        {
            // The socket is IPv4 only. ReceiveTimeout comes from RespondTimeOut in milliseconds,
            // and a value of 0 means receives wait indefinitely.
            var socket = new Socket(
                AddressFamily.InterNetwork,
                SocketType.Dgram,
                ProtocolType.Udp) { ReceiveTimeout = this.RespondTimeOut };
            try
            {
                //采用Bind方式绑定指定端口接收(可以不指定IP，指定端口监听就好)
                if (this.NetConfig.LocalPort != 0)
                {
                    // A local address beginning "0." or "127." is replaced by Any, so the socket
                    // listens on every interface. If parsing fails, TryParse leaves localip null,
                    // the endpoint constructor throws, and the catch returns null. A null
                    // LocalIPAddress ends the same way through StartsWith.
                    IPAddress localip = System.Net.IPAddress.Any;
                    if (!this.NetConfig.LocalIPAddress.StartsWith("0.")
                        && !this.NetConfig.LocalIPAddress.StartsWith("127."))
                    {
                        System.Net.IPAddress.TryParse(this.NetConfig.LocalIPAddress, out localip);
                    }
                    var localPoint = new IPEndPoint(localip, this.NetConfig.LocalPort);
                    // In bind mode the socket is returned unconnected, so every send must name its
                    // destination, as both SendBytes overloads do.
                    socket.Bind(localPoint);
                    return socket;
                }

                // For UDP, Connect transmits nothing. It only fixes the default peer and limits
                // received datagrams to that peer, so Connected is true once it succeeds.
                socket.Connect(this.IPAddress, this.Port);
                if (socket.Connected)
                {
                    return socket;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // Every failure path, including swallowed exceptions, disposes the socket and returns
            // null, so callers must treat null as having no socket.
            socket.Dispose();
            return null;
        }

        public override bool SendBytes(IEnumerable<byte> bytes)
        {
            // The wait handle is reset and the buffer cleared before anything else, even when no
            // socket exists.
            this.SocketWait.Reset();
            this.ClearBuff();
            if (this.Socket != null)
            {
                try
                {
                    int sendCount = 0;
                    // A nonzero configured RemotePort wins, then RemotePoint. With neither,
                    // nothing is sent and sendCount stays 0. Example: 5 bytes with no destination
                    // gives 0 != 5, a logged mismatch and false, while an empty sequence gives 0
                    // == 0 and is counted as a sent package.
                    if (this.NetConfig.RemotePort != 0)
                    {
                        // Parse throws on a malformed or null RemoteIPAddress. The catch below
                        // logs it and the method returns false.
                        sendCount = this.Socket.SendTo(bytes.ToArray(), new IPEndPoint(System.Net.IPAddress.Parse(this.NetConfig.RemoteIPAddress), this.NetConfig.RemotePort));
                    }
                    else if (this.RemotePoint != null)
                    {
                        sendCount = this.Socket.SendTo(bytes.ToArray(), this.RemotePoint);
                    }

                    if (sendCount != bytes.Count())
                    {
                        ScadaExtersion.PrintDebugLine(this.CommInfo + " socket 发送字节数和要发送的字节数不匹配");
                    }
                    else
                    {
                        // The counters grow only on a full send: TxCount by the byte count,
                        // TxPackageCount by one.
                        this.TxCount += sendCount;
                        this.TxPackageCount++;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    ScadaExtersion.PrintDebugLine($"{this.CommInfo}\r\n {ex}");
                }
            }
            else
            {
                // With no socket, the attempt counts as a missed response and the method returns
                // false.
                this.NoResponseCnt++;
            }

            return false;
        }

        public bool SendBytes(string ipAddress, int port, IEnumerable<byte> bytes)
        {
            this.SocketWait.Reset();
            this.ClearBuff();
            if (this.Socket != null)
            {
                try
                {
                    // The destination comes only from the arguments; NetConfig and RemotePoint are
                    // ignored. An unparsable ipAddress throws, is logged, and gives false.
                    int sendCount = this.Socket.SendTo(bytes.ToArray(), new IPEndPoint(System.Net.IPAddress.Parse(ipAddress), port));
                    if (sendCount != bytes.Count())
                    {
                        ScadaExtersion.PrintDebugLine(this.CommInfo + " socket 发送字节数和要发送的字节数不匹配");
                    }
                    else
                    {
                        this.TxCount += sendCount;
                        this.TxPackageCount++;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    ScadaExtersion.PrintDebugLine($"{this.CommInfo}\r\n {ex}");
                }
            }
            else
            {
                this.NoResponseCnt++;
            }

            return false;
        }
    }

    /// <summary>
    /// 虚拟通道
    /// </summary>
    [DisplayName("虚拟通道")]
    public class VirtualComm : BaseComm
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualComm"/> class.
        /// </summary>
        public VirtualComm()
        {
            // The channel always reports Connected, since no socket or route exists behind it.
            this.ConnectState = ConnectStates.Connected;
            this.CommInfo = nameof(VirtualComm);
            // Removing "Comm" from "VirtualComm" yields "Virtual".
            this.CommType = nameof(VirtualComm).Replace("Comm", string.Empty);
        }

        public override void Pause()
        {
        }

        public override void Resume()
        {
        }

        public override bool RouteOK()
        {
            return true;
        }

        public override bool SendBytes(IEnumerable<byte> bytes)
        {
            // Only the byte count is recorded, and the method returns true without sending
            // anything. Unlike UdpComm, it does not increment TxPackageCount.
            this.TxCount += bytes.Count();
            return true;
        }
    }
}
