/*
 * Runs a two-node redundancy link in which each node hosts a Fleck WebSocket server on its local
 * port and also dials the peer's server with a ClientWebSocket. When the peer connects in, the
 * server side sends it this node's state as text and keeps one ping at a time in flight, matched
 * by a counter in the ping payload. The client side reads the peer's state text; if the peer
 * reports Running, this node becomes Standby, and when the link closes or fails it takes Running
 * and reconnects every three seconds. Start reads addresses and ports from ServiceConfig, so the
 * config must be set first; one shared instance lives in a static field.
 */
using System.Net.WebSockets;
using Fleck;
using log4net;
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA.CommonLib.Service;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SCADA_DAQ.Plugin.Core.Service
{
    [DisplayName("冗余服务")]
    [Description("提供双机冗余服务")]
    public class Redundancy : BaseService
    {
        /// <summary>
        /// Time of the last ping sent or matching pong received; CheckPing sends again only after
        /// more than one second has passed since this.
        /// </summary>
        private DateTime lastPingTime;
        private DateTime lastPongTime;
        private string remoteUrl;
        /// <summary>
        /// Grows on each mismatched pong and on each CheckPing pass that sends nothing; cleared
        /// only after more than three matched pongs in a row.
        /// </summary>
        private int pingFailCount;
        private int pingSuccessCount;
        /// <summary>
        /// Written as four bytes into every ping payload; a pong counts only if its payload reads
        /// back as this current value.
        /// </summary>
        private uint pingId;
        private uint pongId;
        private RedundancyConfig config;
        private static Redundancy redundancy;
        /// <summary>
        /// Guarded by lock(this) in BeginConnect so only one reconnect loop runs; cleared when a
        /// connection opens or the retry wait is cancelled.
        /// </summary>
        private bool isTryConnecting;
        /// <summary>
        /// Replaced on each BeginConnect; its token bounds both the connect attempts and the
        /// client's ReceiveAsync calls.
        /// </summary>
        private CancellationTokenSource cancleConnect;
        public override ObservableObject ServiceConfig
        {
            get => config;
            set => config = (RedundancyConfig)value;
        }

        private Fleck.WebSocketServer server { get; set; }
        private IWebSocketConnection remoteClient {  get; set; }
        private ClientWebSocket webSocket { get; set; }
        private ConnectStates localClientState { get; set; }

        public override Type ConfigType => typeof(RedundancyConfig);
        public static Redundancy Instance => redundancy;
        /// <summary>
        /// Only this setter logs the change; OnClose and BeginConnect write redundancyStates
        /// directly, so those switches to Running are not logged here.
        /// </summary>
        public RedundancyStates RedundancyState {
            get => redundancyStates;
            private set
            {
                if (value != redundancyStates)
                {
                    Log.Info($"冗余切换状态:{redundancyStates}->{value}");
                    redundancyStates = value;

                }
            } 
        }
        private RedundancyStates redundancyStates = RedundancyStates.UnKnown;
        /// <summary>
        /// Records the first instance built in the static field, so Instance returns it even if the
        /// constructor is reached without Create.
        /// </summary>
        private Redundancy()
        {
            if (redundancy == null)
            {
                redundancy = this;
            }
        }

        public static Redundancy Create()
        {
            if (redundancy == null)
            {
                redundancy = new Redundancy();
            }
            return redundancy;
        }

        /// <summary>
        /// Builds the peer URL, starts the server on a separate thread, then starts the ping and
        /// connect loops without waiting for the server; it returns true in every case.
        /// </summary>
        public override bool Start()
        {
            _ = base.Start();
            remoteUrl = $"ws://{config.RemoteAddress}:{config.RemotePort}";
            FleckLog.Level = config.LogLevel;
            server = new Fleck.WebSocketServer($"ws://0.0.0.0:{config.LocalPort}", true);
            var thead = new Thread(() => {
                server.Start((socket =>
                {
                    #region 回调函数
                    socket.OnOpen = () =>
                    {
                        string clentstring = socket.ConnectionInfo.ClientIpAddress + ":" + socket.ConnectionInfo.ClientPort.ToString();
                        // The peer is recognised only by an exact string match of its IP with
                        // RemoteAddress; other connections get no ping or pong handling.
                        if (socket.ConnectionInfo.ClientIpAddress.Equals(config.RemoteAddress))
                        {
                            remoteClient=socket;
                            FleckLog.Info("冗余远端已连接," + clentstring);
                            pingId++;
                            // Sends the first ping and then this node's state name, such as
                            // "Running", which the peer's ClientDataProcess parses back with
                            // Enum.Parse.
                            remoteClient.SendPing(BitConverter.GetBytes(pingId));
                            remoteClient.Send(string.Format($"{RedundancyState}"));
                            lastPingTime = DateTime.Now;
                            // After a 100 ms pause the echoed payload is compared with pingId; on
                            // a match the next ping goes out with the id raised by one. For
                            // example, with pingId 5, a pong carrying 5 sends ping 6, while a pong
                            // carrying 4 resets the success count and raises the fail count.
                            remoteClient.OnPong = async (pong) =>
                            {
                                await Task.Delay(100);
                                if (BitConverter.ToUInt32(pong, 0) == pingId)
                                {
                                    lastPingTime = DateTime.Now;
                                    pingSuccessCount++;
                                    // Fail count clears on the fourth consecutive matched pong,
                                    // since the check is more than three.
                                    if (pingSuccessCount > 3)
                                    {
                                        pingFailCount = 0;
                                    }
                                    if (remoteClient != null)
                                    {
                                        pingId++;
                                        await remoteClient.SendPing(BitConverter.GetBytes(pingId));
                                        lastPingTime = DateTime.Now;
                                    }
                                }
                                else
                                {
                                    pingSuccessCount = 0;
                                    pingFailCount++;
                                }
                            };
                        }
                    };

                    socket.OnClose = () =>
                    {
                        string clentstring = socket.ConnectionInfo.ClientIpAddress + ":" + socket.ConnectionInfo.ClientPort.ToString();
                        // Losing the peer's inbound connection makes this node Running at once,
                        // without waiting for the client side to notice.
                        if (socket.ConnectionInfo.ClientIpAddress.Equals(config.RemoteAddress))
                        {
                            remoteClient =null;
                            FleckLog.Info("冗余远端已断开," + clentstring);
                            redundancyStates = RedundancyStates.Running;
                        }
                    };


                    socket.OnMessage = message =>
                    {
                    };
                    #endregion
                }));
                // Set after server.Start on the same thread, so it takes effect once the server is
                // already listening.
                server.RestartAfterListenError = true;
            });
            thead.Start();
            CheckPing();
            BeginConnect();
            return true;
        }

        /// <summary>
        /// Closes the client socket without awaiting the close, drops the peer connection and
        /// disposes the server; the background loops end on their next IsRunning check.
        /// </summary>
        public override bool Stop()
        {
            _ = base.Stop();
            if (webSocket?.State == WebSocketState.Open)
                _ = webSocket.CloseAsync(WebSocketCloseStatus.Empty, "", CancellationToken.None).GetAwaiter();
            if (remoteClient != null)
            {
                remoteClient.Close();
                remoteClient = null;
            }
            if (server != null)
            {
                server.Dispose();
            }
            return true;
        }
        /// <summary>
        /// Polls every 100 ms while running; it resends the current pingId, not a new one, when
        /// more than a second has passed and a peer is connected, and otherwise counts a failure.
        /// Any send error clears remoteClient.
        /// </summary>
        private void CheckPing()
        {
            Task.Run(async () =>
            {
                while (IsRunning)
                {
                    try
                    {
                        if ((DateTime.Now - lastPingTime).TotalSeconds > 1 && remoteClient != null)
                        {
                            // 发送WebSocket Ping消息
                            await remoteClient.SendPing(BitConverter.GetBytes(pingId));
                            lastPingTime = DateTime.Now;
                            Log.Info("ping is send");
                        }
                        else
                        {
                            pingFailCount++;
                        }
                        await Task.Delay(100);
                    }
                    catch (Exception e)
                    {
                        remoteClient = null;
                        FleckLog.Debug(e.ToString());
                    }
                }
            });
        }

        /// <summary>
        /// Only one caller gets past the lock; a second call while a loop is active returns at
        /// once.
        /// </summary>
        private void BeginConnect()
        {
            lock (this)
            {
                if (!isTryConnecting)
                {
                    isTryConnecting = true;
                }
                else
                {
                    return;
                }
            }
            cancleConnect = new CancellationTokenSource();
            Task.Run(async () =>
            {
                while (IsRunning)
                {
                    try
                    {
                        // A fresh ClientWebSocket is created for each attempt, because a
                        // ClientWebSocket cannot connect again after a ConnectAsync call.
                        webSocket = new ClientWebSocket();
                        await webSocket.ConnectAsync(new Uri(remoteUrl), cancleConnect.Token);
                    }
                    catch (Exception)
                    {
                        // 连接失败
                    }

                    // On success the reader loop takes over, and this loop exits so that a later
                    // failure can start a new one.
                    if (webSocket.State == WebSocketState.Open)
                    {
                        localClientState = ConnectStates.Connected;
                        isTryConnecting= false;
                        ClientDataProcess();
                        break;
                    }
                    else
                    {
                        // A node that cannot reach its peer on the first try leaves UnKnown and
                        // takes Running, so a lone node becomes active.
                        if (redundancyStates == RedundancyStates.UnKnown)
                        {
                            redundancyStates = RedundancyStates.Running;
                        }
                        await Task.Delay(3000,cancleConnect.Token);//3s后重连
                        // 取消
                        if (cancleConnect.Token.IsCancellationRequested)
                        {
                            isTryConnecting = false;
                            break;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Reads peer messages into a 100-byte buffer; every fragment is written to the start of
        /// the same buffer, so only the last fragment and its Count are kept.
        /// </summary>
        private void ClientDataProcess()
        {
            Task.Run(async () =>
            {
                while (IsRunning)
                {
                    try
                    {
                        int buffsize = 100;
                        ArraySegment<byte> reviceBuff = new ArraySegment<byte>(new byte[buffsize]);
                        WebSocketReceiveResult ret;
                        do
                        {
                            ret =await webSocket.ReceiveAsync(reviceBuff, cancleConnect.Token);
                        } while (ret?.EndOfMessage == false);
                        // A close from the peer makes this node Running and starts a fresh connect
                        // loop before the reader ends.
                        if (ret.MessageType == WebSocketMessageType.Close)
                        {
                            webSocket.Dispose();
                            RedundancyState = RedundancyStates.Running;
                            BeginConnect();
                            break;
                        }
                        else if (ret.MessageType == WebSocketMessageType.Text)
                        {
                            // 处理接收到的数据
                            string data = Encoding.UTF8.GetString(reviceBuff.Array, 0, ret.Count);
                            // Text that is not a state name makes Enum.Parse throw, which is
                            // handled by the catch below as a lost link.
                            RedundancyStates states = (RedundancyStates)Enum.Parse(typeof(RedundancyStates), data);
                            Log.Info($"当前远端状态:{states}");
                            // With the nodes A and B, if A is already Running when B connects, A's
                            // server sends "Running" and B becomes Standby; any other peer state
                            // leaves this node's state unchanged.
                            if (states == RedundancyStates.Running)
                            {
                                RedundancyState = RedundancyStates.Standby;
                            }
                            await Task.Delay(10);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any receive or parse error disposes the socket, takes Running and
                        // reconnects, matching the close path.
                        webSocket.Dispose();
                        RedundancyState = RedundancyStates.Running;
                        BeginConnect();
                        Log.Error(e);
                        break;

                    }
                }
            });
        }
    }
    /// <summary>
    /// Settings that Start reads once; a setter raises a change notification only when the value
    /// actually differs.
    /// </summary>
    public class RedundancyConfig: ObservableObject
    {
        private int _LocalPort = 7880;
        /// <summary>
        /// Copied to FleckLog.Level in Start, so a change applies only on the next Start.
        /// </summary>
        private LogLevel _LogLevel = LogLevel.Warn;
        private string _RemoteAddress;
        private int _RemotePort = 7880;
        [AutoViewProperty("本地端口")]
        [Range(1, 65535)]
        public int LocalPort
        {
            get => _LocalPort;
            set
            {
                if (value != _LocalPort)
                {
                    _LocalPort = value;
                    OnPropertyChanged(nameof(LocalPort));
                }
            }
        }

        [AutoViewProperty("日志级别", Icon = "PriorityHigh")]
        public LogLevel LogLevel
        {
            get => _LogLevel;
            set
            {
                if (value != _LogLevel)
                {
                    _LogLevel = value;
                    OnPropertyChanged(nameof(LogLevel));
                }
            }
        }

        /// <summary>
        /// No default, and used twice: in the peer URL and for the exact string match against
        /// inbound client IPs in OnOpen.
        /// </summary>
        [AutoViewProperty("远端地址")]
        public string RemoteAddress
        {
            get => _RemoteAddress;
            set
            {
                if (value != _RemoteAddress)
                {
                    _RemoteAddress = value;
                    OnPropertyChanged(nameof(RemoteAddress));
                }
            }
        }

        [AutoViewProperty("远端端口")]
        [Range(1, 65535)]
        public int RemotePort
        {
            get => _RemotePort;
            set
            {
                if (value != _RemotePort)
                {
                    _RemotePort = value;
                    OnPropertyChanged(nameof(RemotePort));
                }
            }
        }
    }
}
