/*
 * Hosts a Fleck WebSocket server as a configurable service that answers gzip-compressed JSON RPC
 * requests and can push text to all clients. The constructor routes Fleck's log output into Log.
 * Start opens the listener on a worker thread using the port and log level from WebSocketConfig.
 * Each connection's callbacks keep AllSockets current and raise ClientConnected and
 * ClientDisconnected. Stop closes the tracked connections and disposes the listener, and Publish
 * sends to whatever AllSockets holds at that moment.
 */
using Fleck;
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Threading;

namespace SCADA_DAQ.Plugin.Core.Service
{
    public class WebSocketClientConnected : EventArgs
    {
        public IWebSocketConnection SocketConnection { get; set; }
    }
    public class WebSocketClientDisconnected : EventArgs
    {
        public IWebSocketConnection SocketConnection { get; set; }
    }

    class WebSocketConfig : ObservableObject
    {
        private LogLevel _LogLevel = LogLevel.Warn;
        [AutoViewProperty("日志级别", Icon = "PriorityHigh")]
        public LogLevel LogLevel
        {
            get { return _LogLevel; }
            set
            {
                if (value != _LogLevel)
                {
                    _LogLevel = value;
                    OnPropertyChanged("LogLevel");
                }
            }
        }
        /// <summary>
        /// The default of 7881 lies inside the declared range of 6888 to 7888.
        /// </summary>
        private int _Port = 7881;

        /// <summary>
        /// 服务端口
        /// </summary>
        [AutoViewProperty("服务端口", Icon = "Ethernet")]
        [Range(6888, 7888)]
        public int Port
        {
            get { return _Port; }
            set
            {
                if (value != _Port)
                {
                    _Port = value;
                    OnPropertyChanged("Port");
                }
            }
        }
    }


    [DisplayName("WebSocket服务器")]
    [Description("提供WebSocket服务器服务,可供第三方通过WebSocket访问")]
    public class WebSocketServer : BaseService
    {
        WebSocketConfig config;
        public event EventHandler<WebSocketClientConnected> ClientConnected;
        public event EventHandler<WebSocketClientDisconnected> ClientDisconnected;

        /// <summary>
        /// Creates a default config on first read. The setter casts to WebSocketConfig, so
        /// assigning another type throws InvalidCastException, while assigning null makes the next
        /// read create a fresh default.
        /// </summary>
        public override ObservableObject ServiceConfig
        {
            get
            {
                return config ?? (config = new WebSocketConfig());
            }
            set
            {
                config = (WebSocketConfig)value;
            }
        }

        public override Type ConfigType => typeof(WebSocketConfig);

        /// <summary>
        /// Used as a thread-safe set: each connection is both key and value, so TryAdd and
        /// TryRemove are all the bookkeeping needed.
        /// </summary>
        private readonly ConcurrentDictionary<IWebSocketConnection, IWebSocketConnection> AllSockets = new ConcurrentDictionary<IWebSocketConnection, IWebSocketConnection>();

        public WebSocketServer()
        {
            // FleckLog.LogAction is static, so this sink applies to every Fleck server in the
            // process, and the last instance constructed is the one that sets it. Messages below
            // FleckLog.Level are dropped, so with the default Warn, Debug and Info entries never
            // reach Log.
            FleckLog.LogAction = (level, message, ex) =>
            {
                if (level < FleckLog.Level) return;
                switch (level)
                {
                    case LogLevel.Error:
                        Log.Error(message, ex);
                        break;

                    case LogLevel.Warn:
                        Log.Warn(message, ex);
                        break;

                    case LogLevel.Info:
                        Log.Info(message, ex);
                        break;

                    case LogLevel.Debug:
                    default:
                        Log.Debug(message, ex);
                        break;
                }
            };
        }

        Fleck.WebSocketServer server;

        public override bool Start()
        {
            // Reads the config field rather than ServiceConfig, so a config must have been
            // assigned, or ServiceConfig read, before Start.
            FleckLog.Level = config.LogLevel;
            // Listens on all IPv4 addresses at the configured port; the second argument turns on
            // dual-stack listening.
            server = new Fleck.WebSocketServer($"ws://0.0.0.0:{config.Port}", true);
            new Thread(() =>
            {
                server.Start(socket =>
                {
                    socket.OnOpen = () =>
                    {
                        FleckLog.Info(socket.ConnectionInfo.ClientIpAddress + ":" + socket.ConnectionInfo.ClientPort + " Open!");
                        ClientConnected?.Invoke(this, new WebSocketClientConnected { SocketConnection = socket });
                        // The connected event fires before the socket is added, so a handler that
                        // calls Publish does not yet reach this client.
                        AllSockets.TryAdd(socket, socket);
                    };

                    socket.OnClose = () =>
                    {
                        FleckLog.Info(socket.ConnectionInfo.ClientIpAddress + ":" + socket.ConnectionInfo.ClientPort + " Close!");
                        ClientDisconnected?.Invoke(this, new WebSocketClientDisconnected() { SocketConnection = socket });
                        AllSockets.TryRemove(socket, out var _);
                    };

                    socket.OnBinary = message =>
                    {
                        // Each binary frame must hold gzip-compressed UTF-8 JSON for an
                        // RpcRequest. Requests without RpcPara get no reply, and replies go back
                        // compressed the same way. Text frames have no handler here.
                        var request = JsonHelper.JsonDeserialize<RpcRequest>(Encoding.UTF8.GetString(GzipHelper.DeCompress(message)));
                        if (request?.RpcPara != null)
                        {
                            var respose = RpcService.GetInstance().RpcCall(request);
                            var byteArray = GzipHelper.Compress(Encoding.UTF8.GetBytes(JsonHelper.JsonSerialize(respose)));
                            socket.Send(byteArray);
                        }
                    };
                    // Answers each ping with a pong carrying the same payload.
                    socket.OnPing = ping => socket.SendPong(ping);
                    socket.OnPong = pong => { };
                });
                // Fleck consults this flag when listening fails, so setting it after Start still
                // lets the listener restart.
                server.RestartAfterListenError = true;
            }).Start();

            return base.Start();
        }

        public override bool Stop()
        {
            // Closes a snapshot of the connections, because each close can remove its entry
            // through OnClose while the loop runs. Stop needs a prior Start, since server is only
            // created there.
            foreach (var item in AllSockets.Values.ToList())
            {
                item.Close();
            }
            server.Dispose();
            return base.Stop();
        }

        public void Publish(string[] label, string content)
        {
            foreach (var item in AllSockets)
            {
                // Content goes out as an uncompressed text frame, unlike the gzip-compressed
                // binary replies to RPC requests.
                item.Key.Send(content);
            }
        }

        void eh(LogLevel level, string message, Exception ex)
        {
            if (level < FleckLog.Level) return;
            switch (level)
            {
                case LogLevel.Error:
                    Log.Error(message, ex);
                    break;

                case LogLevel.Warn:
                    Log.Warn(message, ex);
                    break;

                case LogLevel.Info:
                    Log.Info(message, ex);
                    break;

                case LogLevel.Debug:
                default:
                    Log.Debug(message, ex);
                    break;
            }
        }

    }
}
