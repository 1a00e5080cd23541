/*
 * Keeps a singleton MQTT client connected to a configured or fallback server, reconnecting with a
 * growing delay, and exposes subscribe, unsubscribe and publish calls. Every subscribed topic is
 * recorded in Topics, and the connected handler subscribes all of them again, so subscriptions
 * outlive reconnects. System topics, namely two RPC topics built from the machine identity plus
 * the configured topic list, are recorded once when the client is created. Messages on the RPC
 * prefix are executed through RpcService and answered, while every other message is raised as
 * MessageReceived.
 */
using MQTTnet.Client;
using System;
using System.Diagnostics;
using System.Threading;
using MQTTnet;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Threading.Tasks;
using SCADA.CommonLib.Service;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;

namespace SCADA_DAQ.Plugin.Core.Service
{
    [DisplayName("Mqtt客户端服务")]
    [Description("提供Mqtt服务端服务,可订阅和发布mqtt消息")]
    public class MqttService : BaseService
    {
        /// <summary>
        /// Shared singleton slot; Create fills it and Instance creates it on first access.
        /// </summary>
        protected static MqttService _mqttClient;
        private MqttConfig _config;
        public static MqttService Instance => _mqttClient == null ? Create() : _mqttClient;
        public bool IsConnected { get; private set; }
        public override SCADA.CommonLib.ObservableObject ServiceConfig
        {
            get
            {
                return _config;
            }
            set
            {
                _config = (MqttConfig)value;
            }
        }
        public override Type ConfigType => typeof(MqttConfig);
        public string ClientId { get; set; }

        public event EventHandler<MQTTnet.Client.MqttApplicationMessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Set by ReSubscribeSystemTopic to the RPC prefix followed by the hashed machine
        /// fingerprint.
        /// </summary>
        private string rpcTopic = "";
        /// <summary>
        /// Consecutive failed connection passes. It sets the reconnect delay and is reset to 0 for
        /// as long as the client stays connected.
        /// </summary>
        private int faliCount;
        protected IMqttClient mqttClient;

        /// <summary>
        /// Every topic the client should hold. Subscribe adds to it even while disconnected, and
        /// the connected handler resubscribes all of its keys on each connect.
        /// </summary>
        public Dictionary<string, string> Topics { get; } = new Dictionary<string, string>();

        /// <summary>
        /// System topics from the last ReSubscribeSystemTopic call, kept so that they can be
        /// unsubscribed before being rebuilt.
        /// </summary>
        private Dictionary<string, string> sysTopics { get; set; } = new Dictionary<string, string>();

        private MqttService() { if (_mqttClient == null) { _mqttClient = this; } }
        public static MqttService Create()
        {
            if (_mqttClient == null)
            {
                _mqttClient = new MqttService();
            }
            return _mqttClient;
        }
        /// <summary>
        /// Starts the connect loop on the thread pool and returns true right away, before any
        /// connection exists.
        /// </summary>
        public override bool Start()
        {
            base.Start();
            Task.Run(new Action(BegingConnect));
            return true;
        }

        /// <summary>
        /// Loops while the service runs. Each pass creates the client if it does not exist yet,
        /// tries to connect, waits while connected, then waits the backoff delay before the next
        /// attempt. Exceptions are swallowed, so the loop only ends when IsRunning turns false.
        /// </summary>
        private async void BegingConnect()
        {
            var computerId = AppRuntime.RuntimeInfo.ComputerId;
            string clientId = AppRuntime.RuntimeInfo.ClientId;
            ClientId = clientId;
            while (IsRunning)
            {
                try
                {
                    // The client and its handlers are created only once and reused on every later
                    // pass, and the system topics are recorded before the first connect.
                    if (mqttClient == null)
                    {
                        var factory = new MqttFactory();
                        mqttClient = factory.CreateMqttClient();
                        ReSubscribeSystemTopic();
                        mqttClient.ApplicationMessageReceivedAsync += MqttClient_ApplicationMessageReceivedAsync;
                        mqttClient.ConnectedAsync += MqttClient_ConnectedAsync;
                        mqttClient.DisconnectedAsync += MqttClient_DisconnectedAsync;
                    }
                    // An empty MqttServer setting falls back to the system's web server address,
                    // and a Port of 0 falls back to 1883.
                    string serverIp = string.IsNullOrEmpty(_config.MqttServer) ? AppRuntime.SystemConfig.WebServer : _config.MqttServer;

                    var options = new MqttClientOptionsBuilder()
                          .WithTcpServer(serverIp, _config.Port == 0 ? 1883 : _config.Port)
                          .WithCredentials(_config.UserName, _config.Password)
                          .WithClientId(clientId ?? Guid.NewGuid().ToString()).WithCleanSession(true)
                          .Build();
                    // A failed connect is ignored here, because IsConnected is set only by the
                    // connected handler and stays false when the connect fails.
                    try
                    {
                        await mqttClient.ConnectAsync(options, CancellationToken.None);
                    }
                    catch (Exception)
                    {
                    }
                    // Polls every 500 ms while the link holds. Because faliCount is cleared during
                    // this wait, a drop after a good connection retries after the shortest delay.
                    while (IsConnected && IsRunning)
                    {
                        Thread.Sleep(500);
                        faliCount = 0;
                    }
                    //faliCount 失败次数

                    for (int i = 0; i < Math.Min(3 * Math.Pow(2, faliCount), 120) * 10; i++)
                    {
                        if (IsRunning)
                        {
                            Thread.Sleep(100);
                        }
                    }
                    // The next pass waits min(3·2^faliCount, 120) seconds in 100 ms steps: 3 s
                    // when faliCount is 0, 12 s at 2, 96 s at 5, and a cap of 120 s from 6 on.
                    faliCount++;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Clears IsConnected and logs only on a connected-to-disconnected change, so repeated
        /// failed attempts do not log each time.
        /// </summary>
        private Task MqttClient_DisconnectedAsync(MqttClientDisconnectedEventArgs arg)
        {
            if (IsConnected)
            {
                IsConnected = false;
                Log.Debug("Mqtt Disconnected:" + arg.ConnectResult?.AssignedClientIdentifier + "," + arg.Exception?.Message + ",Reason:" + arg.ReasonString);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Rebuilds the system topics and subscribes them. When the client is not yet connected,
        /// Subscribe only records them in Topics, and the connected handler subscribes them later.
        /// </summary>
        public void ReSubscribeSystemTopic()
        {
            var computerId = AppRuntime.RuntimeInfo.ComputerId;
            // A missing ProductName is replaced by a new GUID, which makes the fingerprint, and so
            // the RPC topic, differ on every call.
            var digitalFingerprint = computerId + "|" + (AppRuntime.RuntimeInfo.ProductName ?? Guid.NewGuid().ToString());
            var digitalFingerprintMd5 = digitalFingerprint.ToMD5();

            // Removes the previous system topics from Topics and from the broker before the set is
            // cleared.
            foreach (var topic in sysTopics)
            {
                UnSubscribe(sysTopics.Select(t => t.Key));
            }
            sysTopics.Clear();

            rpcTopic = "JALVEVIK_RpcInvoke/" + digitalFingerprintMd5;
            sysTopics[rpcTopic] = rpcTopic;
            if (!string.IsNullOrEmpty(rpcTopic))
            {
                string computerTopic = "JALVEVIK_RpcInvoke/" + computerId;
                sysTopics[computerTopic] = computerTopic;
            }
            // The configured topic list accepts ASCII or full-width semicolons and commas as
            // separators. For example, "a;b，c" becomes a, b and c, and empty pieces are dropped.
            if (!string.IsNullOrEmpty(_config.Topic))
            {
                foreach (string t in _config.Topic.Replace(';', ',').Replace('；', ',').Replace('，', ',').Split(','))
                {
                    if (!string.IsNullOrEmpty(t))
                    {
                        sysTopics[t] = t;
                    }
                }
            }
            Subscribe(sysTopics.Select(t => t.Key));
        }

        /// <summary>
        /// Logs the target as configured, so an empty MqttServer appears blank even though the
        /// fallback address was used.
        /// </summary>
        private Task MqttClient_ConnectedAsync(MqttClientConnectedEventArgs arg)
        {
            IsConnected = true;
            Log.Debug("Mqtt Connected:" + arg.ConnectResult?.AssignedClientIdentifier + ",ClientId:" + ClientId + ","
                + $"TargetServer:{_config.MqttServer}:{_config.Port}," +
                $"ServerKeepAlive:{arg.ConnectResult?.ServerKeepAlive}," +
                $"Result:{arg.ConnectResult.ResultCode}");
            IsConnected = true;
            // Resubscribes every recorded topic, system topics included, because the session is
            // opened with CleanSession(true).
            Subscribe(Topics.Select(t => t.Key).ToList());

            return Task.FromResult(true);
        }

        /// <summary>
        /// Handles the message on the thread pool, and the exceptions it catches are only traced.
        /// </summary>
        private Task MqttClient_ApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs arg)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Any topic that starts with the RPC prefix is treated as an RPC call and
                    // never reaches MessageReceived.
                    if (arg.ApplicationMessage.Topic.StartsWith("JALVEVIK_RpcInvoke"))
                    {
                        string tid = "";
                        try
                        {
                            // The payload is decoded as UTF-8 JSON into an RpcRequest, and the
                            // call's result is sent back as the remote-control response.
                            var rpcCallRequest = JsonHelper.JsonDeserialize<RpcRequest>
                                (Encoding.UTF8.GetString(arg.ApplicationMessage.PayloadSegment.ToArray()));
                            tid = rpcCallRequest.RequestId;
                            var result = RpcService.GetInstance().RpcCall(rpcCallRequest);
                            //返回消息
                            JalvevikCoreManage.RemoteControlResponse(result);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                            // An error response needs the request id, so a payload that fails
                            // before RequestId is read gets no reply and is only logged.
                            if (!string.IsNullOrEmpty(tid))
                            {
                                JalvevikCoreManage.RemoteControlResponse(new BaseResponse
                                {
                                    RequestId = tid,
                                    IsSucceed = false,
                                    Error = new Error
                                    {
                                        Message = ex?.Message
                                    }
                                });
                            }
                        }
                        return;
                    }
                    // Every message outside the RPC prefix goes to MessageReceived subscribers.
                    MessageReceived?.Invoke(this, arg);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });
        }
        /// <summary>
        /// Checks only that the client exists, not that it is connected. The publish runs on the
        /// thread pool and is not awaited, so its outcome never reaches the caller.
        /// </summary>
        public void Publish(string topic, byte[] payLoad, bool retain = false)
        {
            if (mqttClient != null)
            {
                var task = Task.Run(async () =>
                {
                    return await mqttClient.PublishAsync(new MqttApplicationMessage()
                    {
                        Topic = topic,
                        PayloadSegment = new ArraySegment<byte>(payLoad, 0, payLoad.Length),
                        Retain = retain
                    });
                });
            }
            else
            {
                Log.Warn("mqttclient is null or client is not connected");
            }
        }
        /// <summary>
        /// Serializes the object to JSON and sends it as UTF-8 bytes, but only while connected.
        /// Otherwise it logs a warning and sends nothing.
        /// </summary>
        public void Publish(string topic, object payLoad, bool retain = false)
        {
            if (mqttClient != null && mqttClient.IsConnected)
            {
                var sendBytes = Encoding.UTF8.GetBytes(JsonHelper.JsonSerialize(payLoad));
                var task = Task.Run(async () =>
                {
                    return await mqttClient?.PublishAsync(new MqttApplicationMessage()
                    {
                        Topic = topic,
                        PayloadSegment = new ArraySegment<byte>(sendBytes, 0, sendBytes.Length),
                        Retain = retain
                    });
                });
            }
            else
            {
                Log.Warn("mqttclient is null or client is not connected");
            }
        }

        private bool Isbusing { get; set; }
        /// <summary>
        /// The lock on this serializes Subscribe and UnSubscribe. It returns true only when the
        /// broker grants every filter, meaning a result code of GrantedQoS0, 1 or 2. A false return
        /// while disconnected still leaves the topics recorded in Topics.
        /// </summary>
        public bool Subscribe(IEnumerable<string> topics)
        {
            lock (this)
            {
                if (!IsRunning)
                {
                    return false;
                }
                foreach (string t in topics)
                {
                    Topics[t] = t;
                }
                if (mqttClient != null && mqttClient.IsConnected)
                {
                    var task = mqttClient.SubscribeAsync(new MqttClientSubscribeOptions()
                    {
                        TopicFilters = topics.Select(t => new MqttTopicFilterBuilder().WithTopic(t).WithAtLeastOnceQoS().Build()).ToList()
                    }, CancellationToken.None);
                    // Blocks the calling thread until the broker answers the subscribe.
                    var result = task.Result.Items;
                    return result.All(t => t.ResultCode <= MqttClientSubscribeResultCode.GrantedQoS2);
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Drops the topics from Topics first, so a later reconnect does not restore them. Then,
        /// while connected, it waits for the broker's unsubscribe result, logs the result codes and
        /// swallows any exception.
        /// </summary>
        public void UnSubscribe(IEnumerable<string> topics)
        {
            lock (this)
            {
                if (!IsRunning)
                {
                    return;
                }
                foreach (string t in topics)
                {
                    if (Topics.ContainsKey(t))
                    {
                        Topics.Remove(t);
                    }
                }
                if (mqttClient != null && mqttClient.IsConnected)
                {
                    try
                    {
                        var task = mqttClient.UnsubscribeAsync(new MqttClientUnsubscribeOptions()
                        {
                            TopicFilters = topics.ToList()
                        }, CancellationToken.None);
                        Log.Info("mqtt UnsubscribeAsync finish," + JsonHelper.JsonSerialize(task.Result.Items.Select(t => string.Format("{0}", t.ResultCode))));

                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Starts the disconnect without awaiting it and marks the client disconnected at once. The
        /// client object is kept and not cleared.
        /// </summary>
        public override bool Stop()
        {
            base.Stop();

            if (mqttClient != null)
            {
                try
                {
                    mqttClient.DisconnectAsync();
                    IsConnected = false;
                }
                catch (Exception)
                {

                }
            }
            return true;
        }
    }
    /// <summary>
    /// Connection settings read by the connect loop on each attempt.
    /// </summary>
    public class MqttConfig : SCADA.CommonLib.ObservableObject
    {
        /// <summary>
        /// When empty, the client connects to the system's web server address instead.
        /// </summary>
        private string _MqttServer;
        [AutoViewProperty("服务器", Icon = "Server")]
        public string MqttServer
        {
            get { return _MqttServer; }
            set
            {
                if (value != _MqttServer)
                {
                    _MqttServer = value;
                    OnPropertyChanged("MqttServer");
                }
            }
        }

        /// <summary>
        /// A value of 0 is treated as 1883 when connecting.
        /// </summary>
        private int _Port = 1883;
        [AutoViewProperty("端口", Icon = "Ethernet")]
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
        private string _UserName;
        [AutoViewProperty("用户", Icon = "AccountCircleOutline")]
        public string UserName
        {
            get { return _UserName; }
            set
            {
                if (value != _UserName)
                {
                    _UserName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }
        private string _Password;
        [AutoViewProperty("密码", IsPassWord = true, Icon = "LockOutline")]
        public string Password
        {
            get { return _Password; }
            set
            {
                if (value != _Password)
                {
                    _Password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// Parsed by ReSubscribeSystemTopic into the separate system topics.
        /// </summary>
        private string _Topic;
        [AutoViewProperty("主题", WaterMark = "订阅主题,多个主题用分号隔开", Icon = "ArrowURightTop")]
        public string Topic
        {
            get { return _Topic; }
            set
            {
                if (value != _Topic)
                {
                    _Topic = value;
                    OnPropertyChanged("Topic");
                }
            }
        }
    }
}
