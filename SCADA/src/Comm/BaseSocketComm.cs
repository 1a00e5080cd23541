/*
 * Provides the shared socket plumbing for network channels. A background retry loop opens a
 * socket, asynchronous receive callbacks append incoming bytes to ReceiveBuffer and raise
 * data-arrived notifications, and SendBytes writes synchronously after flushing stale input.
 * Derived classes supply the socket through GetNewSocket. When a receive fails or the peer closes,
 * ExceptionHannder disposes the socket, waits about five seconds and calls BeginConnect again.
 * IsTryConnecting, tested and set under lock(this), keeps at most one connect loop per instance,
 * while IsPaused and IsDisposed are polled at each stage so Pause and Dispose can stop receiving
 * and reconnecting.
 */
using System;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SCADA.Comm
{
    /// <summary>
    /// Derived types choose the transport by overriding GetNewSocket; the receive paths here accept
    /// a non-UDP socket only while it reports Connected.
    /// </summary>
    public abstract class BaseSocketComm : BaseComm
    {
        #region 属性
        /// <summary>
        /// local ip and port
        /// </summary>
        public IPEndPoint LocalPoint { get; protected set; }
        /// <summary>
        /// remote ip and port
        /// </summary>
        public IPEndPoint RemotePoint { get; protected set; }
        /// <summary>
        /// Backing field for Socket; assign through the property so ConnectState follows the
        /// socket.
        /// </summary>
        Socket _socket = null;
        /// <summary>
        /// 通讯 socket
        /// </summary>
        protected Socket Socket
        {
            get => _socket;
            // Only a change of reference does anything. Null resets ConnectState to UnKnown, and a
            // new socket sets it from Socket.Connected, replacing whatever ConnectState held just
            // before the assignment.
            set
            {
                if (value != _socket)
                {

                    _socket = value;
                    if (_socket == null)
                    {
                        ConnectState = ConnectStates.UnKnown;
                    }
                    else
                    {
                        ConnectState = Socket.Connected ? ConnectStates.Connected : ConnectStates.UnConnected;
                    }
                }
            }
        }
        /// <summary>
        /// socket 通讯协议类型
        /// </summary>
        ProtocolType ProtocolType { get; set; }
        /// <summary>
        /// 接收消息为空的连续次数
        /// </summary>
        int NullDataCnt { get; set; }
        /// <summary>
        /// socket 缓冲区
        /// </summary>
        protected byte[] SocketBuff { get; set; } = new byte[1024 * 4];
        /// <summary>
        /// socket 的连接锁
        /// </summary>
        AutoResetEvent ConnectLock { get; set; } = new AutoResetEvent(false);
        /// <summary>
        /// 标志是否正在尝试连接 socket
        /// </summary>
        protected bool IsTryConnecting { get; private set; }
        /// <summary>
        /// Backing field for IPAddress. The property's name hides the System.Net.IPAddress type
        /// inside this class, which is why framework calls here spell out the namespace.
        /// </summary>
        string _IPAddress;
        /// <summary>
        /// socket 远程 IP 地址
        /// </summary>
        public string IPAddress
        {
            get => _IPAddress;
            protected set
            {
                // A changed address rebuilds CommInfo before PropertyChanged is raised, so
                // listeners that read CommInfo see the new text.
                if (value != _IPAddress)
                {
                    _IPAddress = value;
                    OnCommInfoChanged();
                    OnPropertyChanged("IPAddress");
                }
            }
        }
        int _Port;
        /// <summary>
        /// socket 远程端口
        /// </summary>
        public int Port
        {
            get => _Port;
            protected set
            {
                // Same pattern as IPAddress: only a real change rebuilds CommInfo and notifies.
                if (value != _Port)
                {
                    _Port = value;
                    OnCommInfoChanged();
                    OnPropertyChanged("Port");
                }
            }
        }
        int _LocalPort;
        /// <summary>
        /// socket 本地端口
        /// </summary>
        public int LocalPort
        {
            get => _LocalPort;
            private set
            {
                // LocalPort does not rebuild CommInfo itself; TryConnect calls OnCommInfoChanged
                // after setting it.
                if (value != _LocalPort)
                {
                    _LocalPort = value;
                    OnPropertyChanged("LocalPort");
                }
            }
        }
        ConnectStates _ConnectState;
        /// <summary>
        /// 连接状态
        /// </summary>
        public override ConnectStates ConnectState
        {
            get => _ConnectState;
            set
            {
                // Equal values are ignored, so OnConnectStateChanged fires once per transition and
                // receives the new state, the previous one and an empty message.
                if (_ConnectState != value)
                {
                    ConnectStates oldState = _ConnectState;
                    _ConnectState = value;
                    OnConnectStateChanged(value, oldState, "");
                }
            }
        }
        #endregion
        /// <summary>
        /// 更新通讯信息
        /// </summary>
        internal override void OnCommInfoChanged()
        {
            string type = "";
            // The label depends on both the protocol and the concrete type. A TCP subclass that is
            // not TcpComm, TcpServer or TcpServerComm gets an empty label, and so does any
            // protocol other than TCP or UDP, leaving the text starting with a bare colon.
            if (ProtocolType == ProtocolType.Tcp)
            {
                if (this is TcpComm)
                {
                    type = "Tcp";
                }
                else if (this is TcpServer || this is TcpServerComm)
                {
                    type = "Svr";
                }
            }
            else if (ProtocolType == ProtocolType.Udp)
            {
                type = "UDP";
            }
            // Once RemotePoint is known it replaces the configured address. Example with
            // RespondTimeOut 1000 and MinInterval 50: a TcpComm whose RemotePoint prints as H:502
            // and whose LocalPort is 50123 shows "Tcp:H:502,50123(1000,50)". Before it connects,
            // the same object shows "Tcp:" followed by IPAddress and ":502,0(1000,50)".
            if (RemotePoint != null)
            {
                CommInfo = $"{type}:{RemotePoint},{LocalPort}({RespondTimeOut},{MinInterval})";
            }
            else
            {
                CommInfo = $"{type}:{IPAddress}:{Port},{LocalPort}({RespondTimeOut},{MinInterval})";
            }
            OnPropertyChanged("CommInfo");
        }
        protected BaseSocketComm(NetConfig netConfig, ProtocolType protocolType)
        {
            // Port is assigned before ProtocolType, so the CommInfo built by its setter has no
            // label yet. The assignments further down replace that text on every path except a
            // parse failure.
            Port = netConfig.RemotePort;
            ProtocolType = protocolType;
            // The settings are copied field by field into this object's own NetConfig, which its
            // property initializer has already created, so later changes to the caller's object
            // are not seen here.
            NetConfig.LocalIPAddress = netConfig.LocalIPAddress;
            NetConfig.LocalPort = netConfig.LocalPort;
            NetConfig.RemoteIPAddress = netConfig.RemoteIPAddress;
            NetConfig.RemotePort = netConfig.RemotePort;
            // A TcpServer describes itself by its local endpoint. This constructor never parses a
            // remote address for it or starts the connect loop.
            if (this is TcpServer)
            {
                CommInfo = $"{ProtocolType}:{NetConfig.LocalIPAddress}:{NetConfig.LocalPort}({RespondTimeOut},{MinInterval})";
                return;
            }
            try
            {
                // IPAddress.Parse accepts only a literal IPv4 or IPv6 address. A host name, empty
                // text or null throws, and the catch then logs and returns, leaving IPAddress
                // unset and no connect attempt started.
                System.Net.IPAddress ipa = System.Net.IPAddress.Parse(netConfig.RemoteIPAddress);
                IPAddress = ipa.ToString();
            }
            catch (Exception e)
            {
                // The CommInfo logged here is the text the Port setter built, because the address
                // was never stored.
                ScadaExtersion.PrintDebugLine($"{CommInfo}\r\n {e}");
                return;
            }
            // Here the label is the ProtocolType enum name, not the short labels OnCommInfoChanged
            // uses; the text is rebuilt after a successful connect.
            CommInfo = $"{protocolType}:{IPAddress}:{Port}({RespondTimeOut},{MinInterval})";
            // BeginConnect runs TryConnect on a task, so the virtual GetNewSocket and RouteOK may
            // execute before a derived constructor body has finished.
            BeginConnect();
        }

        protected BaseSocketComm(string ipAddr, int port, ProtocolType protocolType)
        {
            // The address is validated first. On failure this constructor returns before Port and
            // ProtocolType are assigned, so both keep their defaults and no connection is
            // attempted.
            try
            {
                System.Net.IPAddress ipa = System.Net.IPAddress.Parse(ipAddr);
                IPAddress = ipa.ToString();
            }
            catch (Exception e)
            {
                ScadaExtersion.PrintDebugLine($"{CommInfo}\r\n {e}");
                return;
            }

            Port = port;
            ProtocolType = protocolType;
            CommInfo = $"{protocolType}:{IPAddress}:{port}({RespondTimeOut},{MinInterval})";
            // TcpServer instances are left idle; other types start the connect loop immediately.
            if (!(this is TcpServer))
            {
                BeginConnect();
            }
        }
        /// <summary>
        /// 处理异步接收消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void SocketArgsCompleted(object sender, SocketAsyncEventArgs e)
        {
            // Completion handler for the SocketAsyncEventArgs receive path. Once the object is
            // paused or disposed, completions are dropped without re-arming, which ends this
            // receive chain.
            if (IsPaused || IsDisposed)
            {
                return;
            }
            if (e.SocketError == SocketError.Success)
            {
                if (sender is Socket socket)
                {
                    OnBeginDataReceive();
                    // Only the bytes actually transferred are copied; the rest of e.Buffer is
                    // ignored.
                    ReceiveBuffer.AddRange(e.Buffer.Take(e.BytesTransferred));
                    LastDataReceivedTime = DateTime.UtcNow;
                    IPEndPoint IPE = (IPEndPoint)e.RemoteEndPoint;
                    // The notification is raised only when nothing more is waiting on the socket,
                    // so a burst split over several completions produces one event.
                    // ArrivedDataCount is the size of the last completion, not the accumulated
                    // ReceiveBuffer total.
                    if (socket.Available == 0)
                    {
                        OnDataReceived(new DataArrived()
                        {
                            ArrivedDataCount = e.BytesTransferred,
                            Session = new Session() { IpAddress = string.Format("{0}", IPE.Address), Port = IPE.Port }
                        });
                    }
                    // The same event args object is re-armed for the next datagram or segment.
                    socket.ReceiveFromAsync(e);
                    return;
                }
            }
            // A failed completion, or a sender that is not a Socket, is treated as a lost
            // connection. ExceptionHannder acts on the current Socket property rather than the
            // sender, and it can block for about five seconds before PrintSocketError logs the
            // cause.
            OnUnConnected();
            ExceptionHannder(Socket);
            PrintSocketError(e.SocketError);
        }
        /// <summary>
        /// 打印 Socket 错误信息到日志
        /// </summary>
        /// <param name="socketError"></param>
        private void PrintSocketError(SocketError socketError)
        {
            // Each recognised SocketError is logged at Error level with CommInfo in front,
            // including Success if it is passed in. Codes with no case fall to default and log
            // nothing, and nothing is logged when Owner or its Log is null.
            switch (socketError)
            {
                case SocketError.SocketError:
                    Owner?.Log?.Error(CommInfo + " 发生了未指定的 Socket 错误。");
                    break;
                case SocketError.Success:
                    Owner?.Log?.Error(CommInfo + " Socket 操作成功。");
                    break;
                case SocketError.Disconnecting:
                    Owner?.Log?.Error(CommInfo + " 正常关机正在进行中。由 WSARecv 和 WSARecvFrom 返回，以指示远程方已启动正常关闭序列。");
                    break;
                case SocketError.OperationAborted:
                    Owner?.Log?.Error(CommInfo + " 由于 Socket 已关闭，重叠的操作被中止。由于套接字关闭或在 WSAIoctl 中执行 SIO_FLUSH 命令，因此取消了重叠操作。");
                    break;
                case SocketError.IOPending:
                    Owner?.Log?.Error(CommInfo + @" 应用程序已启动一个无法立即完成的重叠操作。应用程序已启动一个无法立即完成的重叠操作。 操作完成后，稍后将提供完成指示。");
                    break;
                case SocketError.Interrupted:
                    Owner?.Log?.Error(CommInfo + " 已取消阻止 Socket 调用的操作。调用 WSACancelBlockingCall 中断了阻止操作。");
                    break;
                case SocketError.AccessDenied:
                    Owner?.Log?.Error(CommInfo + " 已试图通过被其访问权限禁止的方式访问 Socket。尝试以被其访问权限禁止的方式访问套接字。 例如，使用 setockopt (SO_BROADCAST) 为 sendto 使用广播地址，而无需设置广播权限。\r\nWSAEACCES 错误的另一个可能原因是，在 Windows NT 4.0 上调用绑定函数 (SP4 及更高版本) 时，另一个应用程序、服务或内核模式驱动程序将绑定到具有独占访问权限的同一地址。 这种独占访问是 sp4 及更高版本Windows NT 4.0 的新功能，通过使用 SO_EXCLUSIVEADDRUSE 选项实现。");
                    break;
                case SocketError.Fault:
                    Owner?.Log?.Error(CommInfo + @" 基础套接字提供程序检测到无效的指针地址。系统在尝试使用调用的指针参数时检测到指针地址无效。 如果应用程序传递的指针值无效，或者缓冲区的长度太小，则会发生此错误。 例如，如果参数（ sockaddr 结构）的长度小于 sockaddr () 的大小。");
                    break;
                case SocketError.InvalidArgument:
                    Owner?.Log?.Error(CommInfo + @" 给 Socket 成员提供了一个无效参数。例如， (为 setsockopt 函数指定无效级别) 提供了一些无效参数。 在某些情况下，它还指套接字的当前状态，例如，在未侦听的套接字上调用 accept ");
                    break;
                case SocketError.TooManyOpenSockets:
                    Owner?.Log?.Error(CommInfo + " 基础套接字提供程序中打开的套接字太多。打开的套接字太多。 每个实现可能具有全局、每个进程或每个线程的最大可用套接字句柄数。");
                    break;
                case SocketError.WouldBlock:
                    Owner?.Log?.Error(CommInfo + @" 对非阻止性套接字的操作不能立即完成。此错误是从无法立即完成的非阻止套接字上的操作返回的，例如，在没有排队要从套接字读取数据时进行 recv 。 这是一个非致命错误，应稍后重试该操作。 WSAEWOULDBLOCK 在非阻止SOCK_STREAM套接字上调用 连接 是正常的，因为必须经过一段时间才能建立连接。");
                    break;
                case SocketError.InProgress:
                    Owner?.Log?.Error(CommInfo + @" 阻止操作正在进行中。阻止操作当前正在执行。 Windows 套接字仅允许单个阻止操作（每个任务或线程）未完成，如果进行了任何其他函数调用， (它是否引用该套接字或任何其他套接字) 函数将失败并出现 WSAEINPROGRESS 错误。");
                    break;
                case SocketError.AlreadyInProgress:
                    Owner?.Log?.Error(CommInfo + @" 非阻止性 Socket 已有一个操作正在进行中。在操作已在正在进行的非阻止套接字上尝试了一个操作，即在已 连接的 非阻止套接字上调用第二次连接，或者取消已取消或已完成的 WSAAsyncGetXbyY) (异步请求。");
                    break;
                case SocketError.NotSocket:
                    Owner?.Log?.Error(CommInfo + @" 对非套接字尝试 Socket 操作。尝试对不是套接字的内容执行操作。 套接字句柄参数未引用有效的套接字，或者对于 select， fd_set 的成员无效。");
                    break;
                case SocketError.DestinationAddressRequired:
                    Owner?.Log?.Error(CommInfo + @" 在对 Socket 的操作中省略了必需的地址。套接字上的操作中省略了所需的地址。 例如，如果使用远程地址ADDR_ANY调用 sendto ，则返回此错误。");
                    break;
                case SocketError.MessageSize:
                    Owner?.Log?.Error(CommInfo + @" 数据报太长。在数据报套接字上发送的消息大于内部消息缓冲区或其他网络限制，或者用于接收数据报的缓冲区小于数据报本身。");
                    break;
                case SocketError.ProtocolType:
                    Owner?.Log?.Error(CommInfo + @" 此 Socket 的协议类型不正确。在 套接字 函数调用中指定了不支持所请求的套接字类型的语义的协议。 例如，不能使用套接字类型指定 ARPA Internet UDP 协议SOCK_STREAM。");
                    break;
                case SocketError.ProtocolOption:
                    Owner?.Log?.Error(CommInfo + @" 对 Socket 使用了未知、无效或不受支持的选项或级别。在 getsockopt 或 setsockopt 调用中指定了未知、无效或不支持的选项或级别。");
                    break;
                case SocketError.ProtocolNotSupported:
                    Owner?.Log?.Error(CommInfo + @" 未实现或未配置协议。在 套接字 函数调用中指定了不支持所请求的套接字类型的语义的协议。 例如，不能使用套接字类型指定 ARPA Internet UDP 协议SOCK_STREAM。");
                    break;
                case SocketError.SocketNotSupported:
                    Owner?.Log?.Error(CommInfo + @" 在此地址族中不存在对指定的套接字类型的支持。在此地址族中不存在对指定的套接字类型的支持。 例如，可选类型SOCK_RAW可能在 套接字 调用中选择，并且实现根本不支持SOCK_RAW套接字。");
                    break;
                case SocketError.OperationNotSupported:
                    Owner?.Log?.Error(CommInfo + @" 协议族不支持地址族。协议系列尚未配置到系统中，或者不存在任何实现。 此消息的含义与 WSAEAFNOSUPPORT 略有不同。 但是，在大多数情况下，它是可互换的，并且返回这些消息之一的所有 Windows 套接字函数也指定 WSAEAFNOSUPPORT。");
                    break;
                case SocketError.ProtocolFamilyNotSupported:
                    Owner?.Log?.Error(CommInfo + @" 未实现或未配置协议族。协议系列尚未配置到系统中，或者不存在任何实现。 此消息的含义与 WSAEAFNOSUPPORT 略有不同。 但是，在大多数情况下，它是可互换的，并且返回这些消息之一的所有 Windows 套接字函数也指定 WSAEAFNOSUPPORT。");
                    break;
                case SocketError.AddressFamilyNotSupported:
                    Owner?.Log?.Error(CommInfo + @" 不支持指定的地址族。 如果指定了 IPv6 地址族而未在本地计算机上安装 IPv6 堆栈，则会返回此错误。 如果指定了 IPv4 地址族而未在本地计算机上安装 IPv4 堆栈，则会返回此错误。");
                    break;
                case SocketError.AddressAlreadyInUse:
                    Owner?.Log?.Error(CommInfo + @" 通常，只允许使用地址一次。通常，每个套接字地址 (协议/IP 地址/端口) 只允许使用一次。 如果应用程序尝试 将套接字绑定到 已用于现有套接字的 IP 地址/端口、未正确关闭的套接字或仍在关闭过程中的套接字，则会发生此错误。 对于需要将多个套接字 绑定到 同一端口号的服务器应用程序，请考虑使用 setsockopt (SO_REUSEADDR) 。 客户端应用程序通常根本不需要调用 bind - 连接 会自动选择未使用的端口。 当使用涉及ADDR_ANY) 的通配符地址 (调用 绑定 时，WSAEADDRINUSE 错误可能会延迟到提交特定地址。 稍后调用另一个函数（包括 connect、 listen、 WSAConnect 或 WSAJoinLeaf）可能会发生这种情况。");
                    break;
                case SocketError.AddressNotAvailable:
                    Owner?.Log?.Error(CommInfo + @" 选定的 IP 地址在此上下文中无效。请求的地址在其上下文中无效。 这通常是由于尝试 绑定到 对本地计算机无效的地址。 当远程地址或端口对远程计算机无效时，也可能导致 连接、 sendto、 WSAConnect、 WSAConnect、WSAJoinLeaf 或 WSASendTo , (地址或端口 0) 。");
                    break;
                case SocketError.NetworkDown:
                    Owner?.Log?.Error(CommInfo + @" 网络不可用。套接字操作遇到了一个已死的网络。 这可能表明网络系统（也就时说，Windows Sockets DLL 的协议堆栈溢出）、网络接口或局域网本身出现严重故障。");
                    break;
                case SocketError.NetworkUnreachable:
                    Owner?.Log?.Error(CommInfo + @" 不存在到远程主机的路由。尝试对无法访问的网络执行套接字操作。 这通常意味着本地软件不知道到达远程主机的路由。");
                    break;
                case SocketError.NetworkReset:
                    Owner?.Log?.Error(CommInfo + @" 应用程序尝试在已超时的连接上设置 KeepAlive。连接已中断，因为保持活动活动检测到操作正在进行时失败。 如果尝试在已失败的连接上设置SO_KEEPALIVE，则 setsockopt 也可以返回它。");
                    break;
                case SocketError.ConnectionAborted:
                    Owner?.Log?.Error(CommInfo + @" 此连接由 .NET 或基础套接字提供程序中止。已建立的连接被主计算机中的软件中止，可能是由于数据传输超时或协议错误。");
                    break;
                case SocketError.ConnectionReset:
                    Owner?.Log?.Error(CommInfo + @" 此连接由远程对等计算机重置。远程主机强行关闭现有连接。 这通常会导致远程主机上的对等应用程序突然停止、主机重新启动、主机或远程网络接口被禁用，或者远程主机使用硬关闭 (有关远程套接字) SO_LINGER选项的详细信息，请参阅 setsockopt 。 如果在一个或多个操作正在进行时，由于保持连接活动检测到失败，也可能导致此错误。 正在进行的操作失败，WSAENETRESET。 后续操作失败并显示 WSAECONNRESET。");
                    break;
                case SocketError.NoBufferSpaceAvailable:
                    Owner?.Log?.Error(CommInfo + @" 没有可用于 Socket 操作的可用缓冲区空间。无法对套接字执行操作，因为系统缺少足够的缓冲区空间或队列已满。");
                    break;
                case SocketError.IsConnected:
                    Owner?.Log?.Error(CommInfo + @" Socket 已连接。已在已连接的套接字上发出连接请求。 如果针对SOCK_STREAM套接字在连接的SOCK_DGRAM套接字 (上调用 sendto，则某些实现也会返回此错误，sendto 中的 to 参数将被忽略) 尽管其他实现将此视为合法事件。");
                    break;
                case SocketError.NotConnected:
                    Owner?.Log?.Error(CommInfo + @" 应用程序试图发送或接收数据，但是 Socket 未连接。不允许发送或接收数据的请求，因为未连接套接字，并且使用 sendto 在数据报套接字上发送时 () 未提供地址。 任何其他类型的操作也可能返回此错误，例如，如果连接已重置，则 setsockopt 设置 SO_KEEPALIVE 。");
                    break;
                case SocketError.Shutdown:
                    Owner?.Log?.Error(CommInfo + @" 发送或接收数据的请求未得到允许，因为 Socket 已被关闭。不允许发送或接收数据的请求，因为该套接字已在该方向上关闭，并进行了上一次 关闭 调用。 通过调用 关闭 ，请求部分关闭套接字，这是一个信号，表示已停止发送或接收，或两者都已停止。");
                    break;
                case SocketError.TimedOut:
                    Owner?.Log?.Error(CommInfo + @" 连接尝试超时，或者连接的主机没有响应。连接尝试失败，因为连接的一段时间后未正确响应，或者建立的连接失败，因为连接的主机无法响应。");
                    break;
                case SocketError.ConnectionRefused:
                    Owner?.Log?.Error(CommInfo + @" 远程主机正在主动拒绝连接。无法建立连接，因为目标计算机主动拒绝连接。 这通常是由于尝试连接到外部主机上处于非活动状态的服务（即未运行任何服务器应用程序的服务）。");
                    break;
                case SocketError.HostDown:
                    Owner?.Log?.Error(CommInfo + @" 由于远程主机被关闭，操作失败。由于目标主机关闭，套接字操作失败。 套接字操作遇到死主机。 尚未启动本地主机上的网络活动。 错误 WSAETIMEDOUT 更有可能指示这些条件。");
                    break;
                case SocketError.HostUnreachable:
                    Owner?.Log?.Error(CommInfo + @" 没有到指定主机的网络路由。套接字操作尝试访问无法访问的主机。 请参阅 WSAENETUNREACH。");
                    break;
                case SocketError.ProcessLimit:
                    Owner?.Log?.Error(CommInfo + @" 正在使用基础套接字提供程序的进程过多。Windows 套接字实现可能对可以同时使用它的应用程序数有限制。 如果已达到限制，WSAStartup 可能会失败并出现此错误");
                    break;
                case SocketError.SystemNotReady:
                    Owner?.Log?.Error(CommInfo + " 网络子系统不可用。如果 Windows 套接字实现目前无法正常工作，则 WSAStartup 将返回此错误，因为它用于提供网络服务的基础系统当前不可用。 用户应检查：\r\n相应的 Windows 套接字 DLL 文件位于当前路径中。\r\n他们不会尝试同时使用多个 Windows 套接字实现。 如果系统上有多个 Winsock DLL，请确保路径中的第一个 DLL 适用于当前加载的网络子系统。\r\nWindows 套接字实现文档，以确保当前正确安装和配置所有必要的组件。");
                    break;
                case SocketError.VersionNotSupported:
                    Owner?.Log?.Error(CommInfo + @" 基础套接字提供程序的版本超出范围。当前的 Windows 套接字实现不支持应用程序请求的 Windows 套接字规范版本。 检查没有访问任何旧的 Windows 套接字 DLL 文件。");
                    break;
                case SocketError.NotInitialized:
                    Owner?.Log?.Error(CommInfo + @" 尚未初始化基础套接字提供程序。应用程序未调用 WSAStartup 或 WSAStartup 失败。 应用程序可能正在访问当前活动任务不拥有的套接字 (，即尝试在) 的任务之间共享套接字，或者 调用 WSACleanup 的次数太多。");
                    break;
                case SocketError.TypeNotFound:
                    Owner?.Log?.Error(CommInfo + " 未找到指定的类。");
                    break;
                case SocketError.HostNotFound:
                    Owner?.Log?.Error(CommInfo + " 无法识别这种主机。 该名称不是正式的主机名或别名。无法识别这种主机。 该名称不是正式的主机名或别名，或者在查询) (数据库中找不到它。 对于协议和服务查询，也可能返回此错误，这意味着无法在相关数据库中找到指定的名称。");
                    break;
                case SocketError.TryAgain:
                    Owner?.Log?.Error(CommInfo + " 无法解析主机名。 请稍后再试。这通常是主机名解析期间的临时错误，表示本地服务器未收到来自权威服务器的响应。 在稍后的某个时间进行的重试可能成功。");
                    break;
                case SocketError.NoRecovery:
                    Owner?.Log?.Error(CommInfo + " 错误不可恢复或找不到请求的数据库。这表示在数据库查找期间发生了某种不可恢复的错误。 这可能是因为数据库文件 (例如，找不到与 BSD 兼容的 HOSTS、SERVICES 或 PROTOCOLS 文件) ，或者服务器返回了 DNS 请求并出现严重错误。");
                    break;
                case SocketError.NoData:
                    Owner?.Log?.Error(CommInfo + " 在名称服务器上找不到请求的名称或 IP 地址。请求的名称有效且已在数据库中找到，但它没有为其解析的正确关联数据。 通常的示例是使用 gethostbyname 或 WSAAsyncGetHostByName () 尝试使用 DNS (域名服务器) 的主机名到地址转换尝试。 返回 MX 记录，但没有 A 记录，指示主机本身存在，但不可直接访问。");
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 回调异步接收方法
        /// </summary>
        /// <param name="ar"></param>
        protected virtual void SocketReceived(IAsyncResult ar)
        {
            // Callback for BeginReceiveFrom. AsyncState carries the socket the receive was started
            // on, which can differ from the current Socket property after a reconnect.
            if (IsPaused || IsDisposed)
            {
                return;
            }
            // Both BeginReceiveFrom calls in this class pass their socket as the state object,
            // which this cast relies on.
            Socket currentSocket = (Socket)ar.AsyncState;
            try
            {
                //socket 连接成功
                if (currentSocket.Connected || currentSocket.ProtocolType == ProtocolType.Udp)
                {
                    // EndReceiveFrom overwrites this placeholder with the sender's endpoint. For
                    // UDP that sender becomes RemotePoint, so RemotePoint follows whichever peer
                    // sent last.
                    EndPoint clientPoint = new IPEndPoint(System.Net.IPAddress.Any, 0);
                    int recvLength = currentSocket.EndReceiveFrom(ar, ref clientPoint);
                    if (currentSocket.ProtocolType == ProtocolType.Udp)
                    {
                        RemotePoint = clientPoint as IPEndPoint;
                    }
                    // A zero-length read on a connected stream socket means the peer closed it.
                    // Only positive lengths are treated as data; zero goes to the reconnect branch
                    // below.
                    if (recvLength > 0)
                    {
                        // NullDataCnt is reset here on every non-empty read.
                        NullDataCnt = 0;
                        OnBeginDataReceive();
                        ArraySegment<byte> arr = new ArraySegment<byte>(SocketBuff, 0, recvLength);
                        ReceiveBuffer.AddRange(arr);

                        // Anything already queued is drained synchronously into the same
                        // SocketBuff, 4096 bytes by default, and appended. Example: a 6000-byte
                        // reply whose first callback delivers 1460 bytes with 4540 more available
                        // is typically read as 4096 and then 444 bytes, leaving 6000 bytes in
                        // ReceiveBuffer.
                        while (currentSocket.Available > 0 && !IsDisposed)
                        {
                            recvLength = currentSocket.Receive(SocketBuff, SocketBuff.Length, SocketFlags.None);
                            arr = new ArraySegment<byte>(SocketBuff, 0, recvLength);
                            ReceiveBuffer.AddRange(arr);
                        }
                        // The next receive is armed before OnDataReceived runs, so handlers
                        // execute while another receive into SocketBuff is already pending.
                        if (!IsDisposed)
                        {
                            EndPoint newClientEP = new IPEndPoint(System.Net.IPAddress.Any, 0);
                            IAsyncResult asyncResult = currentSocket?.BeginReceiveFrom(SocketBuff, 0, SocketBuff.Length, SocketFlags.None, ref newClientEP, new AsyncCallback(SocketReceived), currentSocket);
                        }
                        LastDataReceivedTime = DateTime.UtcNow;
                        IPEndPoint IPE = (IPEndPoint)clientPoint;
                        // ArrivedDataCount here is the whole ReceiveBuffer count, which includes
                        // everything appended since the last ClearBuff, not just this callback's
                        // bytes.
                        OnDataReceived(new DataArrived()
                        {
                            ArrivedDataCount = ReceiveBuffer.Count,
                            Session = new Session() { IpAddress = string.Format("{0}", IPE.Address), Port = IPE.Port }
                        });
                    }
                    else
                    {
                        // Zero bytes, or a TCP socket that no longer reports Connected, ends in
                        // the same disconnect handling as an exception.
                        OnUnConnected();
                        ExceptionHannder(currentSocket);
                    }
                }
                else
                {
                    OnUnConnected();
                    ExceptionHannder(currentSocket);
                }

            }
            catch (Exception e)
            {
                // Socket errors are logged through their SocketError text; any other exception
                // goes to the debug output.
                if (e is SocketException se)
                {
                    PrintSocketError(se.SocketErrorCode);
                }
                else
                {
                    ScadaExtersion.PrintDebugLine($"{CommInfo}\r\n {e}");
                }
                // Every failure path ends in OnUnConnected followed by ExceptionHannder, which
                // schedules the reconnect.
                OnUnConnected();
                ExceptionHannder(currentSocket);
            }
        }
        /// <summary>
        /// 处理 socket 发生的异常及连接中断事件，
        /// 关闭 引起异常或连接中断的 Socket，并尝试重新连接；挂起或已释放时不重新连接；
        /// </summary>
        /// <param name="socket"></param>
        private void ExceptionHannder(Socket socket)
        {
            // Marks the channel UnConnected whatever the pause state. When the channel is active,
            // it disposes the failed socket, waits five seconds as 50 steps of 100 ms so Dispose
            // can cut the wait short, and then restarts the connect loop. The wait runs on the
            // calling thread, which here is a receive callback.
            ConnectState = ConnectStates.UnConnected;
            // When the channel is paused or disposed, the socket is left for Pause or Dispose to
            // close and no reconnect starts.
            if (!IsPaused && !IsDisposed)
            {
                // The Socket property is not cleared, so it keeps referring to this disposed
                // socket until TryConnect assigns a new one.
                socket?.Dispose();
                for (int i = 0; i < 50; i++)
                {
                    Thread.Sleep(100);
                    if (IsDisposed)
                    {
                        return;
                    }
                }
                // If a loop is already running, BeginConnect only logs, so failures during
                // connecting do not stack loops.
                BeginConnect();
            }
        }
        /// <summary>
        /// 尝试建立 socket 连接
        /// </summary>
        internal virtual void BeginConnect()
        {
            bool startConnect = false;
            // The flag is tested and set under lock(this), the same lock that Pause, Resume,
            // Dispose, Restart and the success branch of TryConnect take, so two callers cannot
            // both start a loop.
            lock (this)
            {
                if (!IsTryConnecting)
                {
                    IsTryConnecting = true;
                    startConnect = true;
                }
                else
                {
                    // A second request while a loop is running is only logged; the running loop
                    // keeps trying.
                    ScadaExtersion.PrintDebugLine($"{CommInfo} connection is trying");
                }
            }
            if (startConnect)
            {
                // The loop runs on a thread-pool task and blocks it with Thread.Sleep between
                // attempts. The lock is released before the task starts.
                Task.Factory.StartNew(TryConnect);
            }
        }
        /// <summary>
        /// 尝试建立 socket 连接
        /// </summary>
        private void TryConnect()
        {
            // RouteOK is evaluated once per loop run. If it reports NotGood, no socket is
            // attempted for the life of this loop, which only logs and waits until paused,
            // disposed or simulated.
            State = RouteOK() ? CommWayState.Good : CommWayState.NotGood;
            while (!IsDisposed)
            {
                try
                {
                    // Logging is throttled to one line per five seconds. TcpServer skips the text
                    // but still moves the timestamp forward.
                    if ((DateTime.UtcNow - LastPrintConnectLogTime).TotalSeconds > 5)
                    {
                        if (!(this is TcpServer))
                        {
                            ScadaExtersion.PrintDebugLine($"{CommInfo} try connecting…… ,  CommState:{State} ");
                        }
                        LastPrintConnectLogTime = DateTime.UtcNow;
                    }
                    if (State == CommWayState.Good)
                    {
                        if (!IsPaused)
                        {
                            OnBeginConnect();
                            // A null socket is not an error. Control falls through to the
                            // Simulated, pause and wait checks, and the next attempt comes about
                            // three seconds later.
                            Socket newSocket = GetNewSocket();
                            if (newSocket != null)
                            {
                                // The socket is published under lock(this) so Dispose cannot slip
                                // in between. If disposal has already happened, the new socket is
                                // closed and the loop ends.
                                lock (this)
                                {
                                    if (IsDisposed)
                                    {
                                        SocketEx.SafeClose(newSocket);
                                        break;
                                    }
                                    LocalPoint = newSocket.LocalEndPoint as IPEndPoint;
                                    // UdpComm takes its RemotePoint from received datagrams in
                                    // SocketReceived instead of from the socket.
                                    if (!(this is UdpComm))
                                    {
                                        RemotePoint = newSocket.RemoteEndPoint as IPEndPoint;
                                    }

                                    EndPoint clientPoint = new IPEndPoint(System.Net.IPAddress.Any, 0);
                                    // Receiving starts with newSocket as the state object before
                                    // Socket is reassigned, so SocketReceived works on the socket
                                    // it was started with.
                                    IAsyncResult asyncResult = newSocket.BeginReceiveFrom(SocketBuff, 0, SocketBuff.Length, SocketFlags.None, ref clientPoint, new AsyncCallback(SocketReceived), newSocket);
                                    ScadaExtersion.PrintDebugLine(string.Format("{0} connected success,local {1},remote {2}", CommInfo, LocalPoint, RemotePoint));
                                    // LocalPort is refreshed only when RemotePoint is known; for
                                    // UdpComm that means a datagram must have arrived on an
                                    // earlier socket.
                                    if (RemotePoint != null)
                                    {
                                        LocalPort = LocalPoint.Port;
                                    }
                                    ConnectState = ConnectStates.Connected;
                                    Socket = newSocket;
                                    // IsTryConnecting is cleared on success, on the pause break
                                    // and on a pause during the retry wait; a dispose return or
                                    // the simulated break leaves it true, so BeginConnect will
                                    // refuse to start another loop until something else resets it.
                                    IsTryConnecting = false;
                                    // CommInfo is rebuilt only after RemotePoint and LocalPort are
                                    // set, so it shows the actual endpoints, and OnConnected is
                                    // raised last.
                                    OnCommInfoChanged();
                                    OnConnected();
                                }
                                // Returning here ends the loop after success; no further attempts
                                // happen until the next BeginConnect.
                                return;
                            }
                        }
                    }
                    // Simulated mode marks the channel Connected without any socket and ends the
                    // loop. It is reached only on passes where no socket was published.
                    if (Simulated)
                    {
                        ConnectState = ConnectStates.Connected;
                        break;
                    }
                    else if (IsPaused)
                    {
                        IsTryConnecting = false;
                        break;
                    }
                    // About three seconds pass between attempts, as 30 steps of 100 ms. Pause and
                    // dispose are polled at each step, and on dispose the current Socket is closed
                    // before leaving.
                    for (int i = 0; i < 30; i++)
                    {
                        Thread.Sleep(100);
                        if (IsPaused)
                        {
                            IsTryConnecting = false;
                            return;
                        }
                        if (IsDisposed)
                        {
                            SocketEx.SafeClose(Socket);
                            return;
                        }
                    }
                }
                catch (SocketException e)
                {
                    PrintSocketError(e.SocketErrorCode);
                }
                catch (Exception e)
                {
                    ScadaExtersion.PrintDebugLine($"{CommInfo}\r\n {e}");
                }
            }
        }
        /// <summary>
        /// 获取新的Socket
        /// </summary>
        /// <returns></returns>
        protected virtual Socket GetNewSocket()
        {
            // The base returns null, so the loop never connects on its own. An override must
            // return a socket that a receive can be started on. For TCP it must already be
            // connected, because SocketReceived treats a non-connected, non-UDP socket as lost.
            return null;
        }
        /// <summary>
        /// 挂起通讯
        /// </summary>
        public override void Pause()
        {
            // Pause holds lock(this), so it cannot interleave with TryConnect publishing a socket.
            // While a connect loop runs, only ConnectLock is signalled and the loop notices
            // IsPaused at its next check. Otherwise the socket is closed and cleared, which sets
            // ConnectState to UnKnown, and the pending receive callback returns early because
            // IsPaused is already true.
            lock (this)
            {
                IsPaused = true;
                if (IsTryConnecting)
                {
                    ConnectLock.Set();
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(CommInfo + " PAUSE");
                    SocketEx.SafeClose(Socket);
                    Socket = null;
                }
            }
        }
        /// <summary>
        /// 恢复通讯
        /// </summary>
        public override void Resume()
        {
            lock (this)
            {
                // Resume clears IsPaused and then calls BeginConnect outside the lock whether or
                // not the channel was paused. If a loop is still marked as running, BeginConnect
                // only logs.
                if (IsPaused)
                {
                    IsPaused = false;
                }
            }
            BeginConnect();
        }
        /// <summary>
        /// 初始化错误类型
        /// </summary>
        internal override void InitErrorDic()
        {
            // Registers this layer's error texts in _ErrorDic under codes 1000 and 1002 to 1005.
            _ErrorDic.Add(1000, "buffer 为 null");
            _ErrorDic.Add(1002, "尝试访问套接字时发生错误");
            _ErrorDic.Add(1003, "socket 已经关闭");
            _ErrorDic.Add(1004, "本地主机地址不存在");
            _ErrorDic.Add(1005, "连接建立不成功或者连接已断开");
        }
        /// <summary>
        /// 网络通讯是否正常
        /// </summary>
        /// <returns></returns>
        public override bool RouteOK()
        {
            // The base always reports a working route, so TryConnect starts in the Good state
            // unless a subclass overrides this.
            return true;
        }
        internal void ClearBuff()
        {

            // Flushes input before a send so the next reply is not mixed with stale bytes. It
            // makes up to 10 reads of up to 1024 bytes each, 1 ms apart, so at most 10240 pending
            // bytes are discarded and anything beyond that stays queued. ReceiveBuffer is then
            // emptied regardless of the connection state.
            byte[] trash = new byte[1024]; // create a large catch-all for the bad data
            int cnt = 0;
            while ((Socket?.Connected ?? false) && Socket?.Available > 0 && cnt < 10)
            {
                Socket.Receive(trash); // EAT the bad data
                cnt++;
                Thread.Sleep(1);
            }
            ReceiveBuffer.Clear();
        }
        public override bool SendBytes(IEnumerable<byte> bytes)
        {
            // SocketWait is reset and input flushed before each send. A null socket, or a TCP
            // socket that SocketEx.IsConnected rejects, adds one to NoResponseCnt and returns
            // false.
            SocketWait.Reset();
            ClearBuff();
            if (Socket != null)
            {
                if (SocketEx.IsConnected(Socket) || Socket.ProtocolType == ProtocolType.Udp)
                {
                    try
                    {
                        int i = 0;
                        if (Socket.ProtocolType == ProtocolType.Udp)
                        {
                            // UDP sends go to the broadcast address on the remote Port, not to
                            // RemotePoint.
                            i = Socket.SendTo(bytes.ToArray(), new IPEndPoint(System.Net.IPAddress.Broadcast, Port));
                        }
                        else
                        {
                            i = Socket.Send(bytes.ToArray());
                        }
                        // A partial send is logged and returns false without touching the
                        // counters. A full send, for example an 8-byte frame, adds 8 to TxCount
                        // and 1 to TxPackageCount.
                        if (i != bytes.Count())
                        {
                            ScadaExtersion.PrintDebugLine($"{CommInfo} socket 发送字节数和要发送的字节数不匹配");
                        }
                        else
                        {
                            TxCount += i;
                            TxPackageCount++;
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception during the send returns false but, unlike the no-socket
                        // case, does not increment NoResponseCnt.
                        ScadaExtersion.PrintDebugLine($"{CommInfo}\r\n {e}");
                    }
                    return false;
                }
            }
            NoResponseCnt++;
            return false;
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            // Dispose is guarded by IsDisposed under lock(this), so repeated calls return at once
            // after the flag is set. After ConnectLock is signalled and the socket closed, receive
            // callbacks and the retry loop find IsDisposed set at their next check and stop.
            lock (this)
            {
                if (IsDisposed)
                {
                    return;
                }
                base.Dispose();
                ConnectLock.Set();
                SocketEx.SafeClose(Socket);
            }
        }
        /// <summary>
        /// 重启通讯
        /// </summary>
        public override void Restart()
        {
            // Restart is ignored while a connect loop is running; otherwise the base restart runs
            // under lock(this).
            lock (this)
            {
                if (IsTryConnecting)
                {
                    return;
                }
                base.Restart();
            }
        }
        /// <summary>
        /// 网络配置
        /// </summary>
        public NetConfig NetConfig { get; set; } = new NetConfig();
    }
}
