using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SCADA.Comm
{
    /// <summary>
    /// TCP服务端:监听本地端口,每个接入的客户端为一个会话(TcpServerComm)
    /// </summary>
    [DisplayName("TCP服务端")]
    [Description("作为TCP服务端等待设备连接")]
    public class TcpServer : BaseSocketComm
    {
        TcpListener _listener;

        readonly ConcurrentDictionary<string, TcpServerComm> _sessions = new ConcurrentDictionary<string, TcpServerComm>();

        /// <summary>
        /// 新客户端接入,Cancel 为 true 时拒绝
        /// </summary>
        public event EventHandler<NewSessionAcceptedEventArgs> NewSessionAccepted;

        public TcpServer(int localPort)
            : this(new NetConfig { LocalPort = localPort })
        {
        }

        public TcpServer(NetConfig netConfig, ResponseInfo responseInfo)
            : this(netConfig)
        {
            this.ResponseInfos = new List<ResponseInfo> { responseInfo };
        }

        public TcpServer(NetConfig netConfig)
            : base(netConfig, ProtocolType.Tcp)
        {
            this.CommType = "TcpServer";
            StartListen();
        }

        private void StartListen()
        {
            var ip = System.Net.IPAddress.Any;
            if (!string.IsNullOrEmpty(NetConfig.LocalIPAddress))
            {
                System.Net.IPAddress.TryParse(NetConfig.LocalIPAddress, out ip);
            }
            _listener = new TcpListener(ip ?? System.Net.IPAddress.Any, NetConfig.LocalPort);
            _listener.Start();
            LocalPoint = (IPEndPoint)_listener.LocalEndpoint;
            CommInfo = $"Svr:{LocalPoint}({RespondTimeOut},{MinInterval})";
            ConnectState = ConnectStates.Connected;
            _listener.BeginAcceptSocket(OnAccept, _listener);
        }

        private void OnAccept(IAsyncResult ar)
        {
            var listener = (TcpListener)ar.AsyncState;
            Socket socket;
            try
            {
                socket = listener.EndAcceptSocket(ar);
            }
            catch (Exception)
            {
                // The listener was stopped.
                return;
            }
            if (IsDisposed || IsPaused)
            {
                SocketEx.SafeClose(socket);
                return;
            }
            try
            {
                listener.BeginAcceptSocket(OnAccept, listener);
            }
            catch (Exception ex)
            {
                ScadaExtersion.PrintDebugLine($"{CommInfo}\r\n {ex}");
            }
            var remote = (IPEndPoint)socket.RemoteEndPoint;
            var session = new Session()
            {
                SessionID = Guid.NewGuid().ToString("N"),
                IpAddress = remote.Address.ToString(),
                Port = remote.Port,
            };
            var args = new NewSessionAcceptedEventArgs { Session = session };
            NewSessionAccepted?.Invoke(this, args);
            if (args.Cancel)
            {
                SocketEx.SafeClose(socket);
                return;
            }
            var comm = new TcpServerComm(socket, session)
            {
                Owner = Owner,
                ResponseInfos = ResponseInfos.Select(t => new ResponseInfo(t.ResponseType)
                {
                    Length = t.Length,
                    EndFlags = t.EndFlags,
                    ComputeLengthFromData = t.ComputeLengthFromData
                }).ToList(),
            };
            _sessions[session.SessionID] = comm;
            comm.DataReceived += (s, e) => Session_DataReceived(comm, e);
            comm.ConnectStateChanged += Session_ConnectStateChanged;
            // The socket is handed over only now, so the first frame finds the session's settings and handlers in place.
            comm.Accept();
            OnPropertyChanged("SessionCount");
        }

        private void Session_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            var comm = (TcpServerComm)sender;
            if (e.ConnectState == ConnectStates.UnConnected && comm.HasConnected)
            {
                CloseSocket(comm.Session.SessionID);
            }
        }

        private void Session_DataReceived(TcpServerComm comm, DataReceivedEventArg e)
        {
            comm.Session.LastDataReceivedTime = DateTime.Now;
            RxCount += e.ReceivedData.Count;
            RxPackageCount++;
            e.Session = comm.Session;
            e.Comm = comm;
            OnDataReceived(comm.Session, e);
        }

        /// <summary>
        /// 当前会话
        /// </summary>
        public List<Session> GetSessions()
        {
            return _sessions.Values.Select(t => t.Session).ToList();
        }

        public int SessionCount => _sessions.Count;

        /// <summary>
        /// 关闭会话
        /// </summary>
        public void CloseSocket(string sessionId)
        {
            if (sessionId != null && _sessions.TryRemove(sessionId, out TcpServerComm comm))
            {
                comm.ConnectStateChanged -= Session_ConnectStateChanged;
                comm.Dispose();
                OnPropertyChanged("SessionCount");
            }
        }

        /// <summary>
        /// 发送给所有会话,有一个发送成功即返回true
        /// </summary>
        public override bool SendBytes(IEnumerable<byte> bytes)
        {
            var data = bytes.ToList();
            bool result = false;
            foreach (var comm in _sessions.Values)
            {
                if (comm.SendBytes(data))
                {
                    result = true;
                }
            }
            if (result)
            {
                TxCount += data.Count;
                TxPackageCount++;
            }
            return result;
        }

        public override bool RouteOK()
        {
            return _listener != null && !IsDisposed;
        }

        public override void Pause()
        {
            IsPaused = true;
            _listener?.Stop();
            foreach (var id in _sessions.Keys.ToList())
            {
                CloseSocket(id);
            }
            ConnectState = ConnectStates.UnConnected;
        }

        public override void Resume()
        {
            if (IsPaused && !IsDisposed)
            {
                IsPaused = false;
                StartListen();
            }
        }

        public override void Restart()
        {
            Pause();
            Resume();
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            base.Dispose();
            _listener?.Stop();
            foreach (var id in _sessions.Keys.ToList())
            {
                CloseSocket(id);
            }
        }
    }

    /// <summary>
    /// TCP服务端的一个客户端会话通道,SendBytes 只发给该客户端
    /// </summary>
    public class TcpServerComm : BaseSocketComm
    {
        /// <summary>
        /// Set by a field initializer, which runs before the base constructor starts the connect loop.
        /// </summary>
        readonly ManualResetEventSlim _socketReady = new ManualResetEventSlim(false);

        Socket _accepted;

        public Session Session { get; }

        /// <summary>
        /// 会话已建立过连接(之后断开即为会话结束)
        /// </summary>
        internal bool HasConnected { get; private set; }

        public TcpServerComm(Socket socket, Session session)
            : base(session.IpAddress, session.Port, ProtocolType.Tcp)
        {
            Session = session;
            CommType = "TcpServer";
            _accepted = socket;
        }

        /// <summary>
        /// 交出接入的Socket,会话开始接收(设置和事件订阅之后调用)
        /// </summary>
        internal void Accept()
        {
            _socketReady.Set();
        }

        /// <summary>
        /// 首次返回接入的Socket;会话断开后不再重连
        /// </summary>
        protected override Socket GetNewSocket()
        {
            _socketReady.Wait(3000);
            var socket = _accepted;
            _accepted = null;
            return socket;
        }

        public override void OnConnected()
        {
            HasConnected = true;
            base.OnConnected();
        }
    }
}
