/*
 * Runs an embedded MQTT broker as a singleton service on the configured TCP port. Start creates an
 * unsignaled ManualResetEvent and launches a listener thread. That thread waits while the port is
 * taken, otherwise builds and starts a fresh MqttServer and then blocks on the event until Stop
 * signals it. The server's connect, disconnect and publish callbacks are logged and re-raised as
 * this class's own events. Connections are checked against two fixed username/password pairs.
 */
using System;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Threading;
using SCADA.CommonLib;
using SCADA.CommonLib.Service;
using SCADA.Comm;

namespace SCADA_DAQ.Plugin.Core.Service
{
    [DisplayName("Mqtt Broker")]
    [Description("提供Mqtt Broker服务")]
    public class MqttBroker : BaseService
    {
        MqttBrokerConfig config;
        public override SCADA.CommonLib.ObservableObject ServiceConfig
        {
            get
            {
                return config;
            }
            // The cast throws InvalidCastException if a config object of any other type is
            // assigned.
            set
            {
                config = (MqttBrokerConfig)value;
            }
        }
        public override Type ConfigType => typeof(MqttBrokerConfig);

        private MqttServer mqttServer;

        /// <summary>
        /// Returns the underlying MqttServer
        /// </summary>
        public MQTTnet.Server.MqttServer MqttServer => mqttServer;

        /// <summary>
        /// Filled by the private constructor on the first Create call, so Instance stays null until
        /// Create has run.
        /// </summary>
        private static MqttBroker mqttBroker;
        /// <summary>
        /// The singleton instance
        /// </summary>
        public static MqttBroker Instance => mqttBroker;
        public event EventHandler<ClientConnectedEventArgs> ClientConnected;
        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;
        public event EventHandler<MQTTnet.Server.InterceptingPublishEventArgs> InterceptingPublished;

        /// <summary>
        /// Starts unsignaled in Start; the listener thread blocks on it after the server starts,
        /// and Stop sets it to release that thread.
        /// </summary>
        private ManualResetEvent mqttServerBrokerLock;

        private MqttBroker() { if (mqttBroker == null) { mqttBroker = this; } }

        /// <summary>
        /// Returns the one shared broker, creating it on the first call; later calls return the
        /// same object.
        /// </summary>
        public static MqttBroker Create()
        {
            if (mqttBroker == null)
            {
                mqttBroker = new MqttBroker();
            }
            return mqttBroker;
        }
        /// <summary>
        /// Returns true even when setting up the listener throws, because the exception is only
        /// logged.
        /// </summary>
        public override bool Start()
        {
            base.Start();
            try
            {
                mqttServerBrokerLock = new ManualResetEvent(false);
                BeginListen();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return true;
        }
        /// <summary>
        /// The listener runs on its own thread, so Start returns without waiting for the broker to
        /// bind its port.
        /// </summary>
        private void BeginListen()
        {
            new Thread(async () =>
            {
                // The port is read once when the thread starts, so a later change to config.Port
                // takes effect only on the next Start; a null config falls back to 1883.
                int mqttPort = config?.Port ?? 1883;
                while (IsRunning)
                {
                    // When another process holds the port, the thread waits 300 × 100 ms = 30 s
                    // and then checks again. It polls IsRunning every 100 ms so that Stop can end
                    // the wait early.
                    if (mqttPort.PortIsUsed())
                    {
                        Log.Debug(string.Format("mqtt broker,port is used:{0}", mqttPort));
                        for (int i = 0; i < 300 && IsRunning; i++)
                        {
                            Thread.Sleep(100);
                        }
                    }
                    else
                    {
                        try
                        {
                            // The default endpoint is NOT encrypted!
                            var optionsBuilder = new MqttServerOptionsBuilder()
                               .WithDefaultEndpoint()
                               .WithConnectionBacklog(100)
                               .WithDefaultEndpointPort(mqttPort);

                            var options = optionsBuilder.Build();
                            var mqttFactory = new MqttFactory();
                            // Detaches the handlers from any server created on an earlier pass
                            // before mqttServer is replaced, so the old instance no longer raises
                            // this class's events.
                            UnRegisterEvent();
                            this.mqttServer = mqttFactory.CreateMqttServer(options);
                            mqttServer.ClientConnectedAsync += MqttServer_ClientConnectedAsync;
                            mqttServer.ValidatingConnectionAsync += MqttServer_ValidatingConnectionAsync;
                            mqttServer.ClientDisconnectedAsync += MqttServer_ClientDisconnectedAsync;
                            mqttServer.StartedAsync += MqttServer_StartedAsync;
                            mqttServer.InterceptingPublishAsync += MqttServer_InterceptingPublishAsync;
                            await mqttServer.StartAsync();
                            // Holds the loop here while the broker is up, so it does not build a
                            // second server on the same port.
                            mqttServerBrokerLock.WaitOne();
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                }
            }).Start();
        }
        /// <summary>
        /// Re-raises every intercepted publish to InterceptingPublished subscribers on the broker's
        /// callback and completes at once.
        /// </summary>
        private Task MqttServer_InterceptingPublishAsync(MQTTnet.Server.InterceptingPublishEventArgs arg)
        {
            InterceptingPublished?.Invoke(this, arg);
            return Task.CompletedTask;
        }

        private Task MqttServer_ClientDisconnectedAsync(MQTTnet.Server.ClientDisconnectedEventArgs arg)
        {
            Log.Info(arg.ClientId + " DisConnected");
            ClientDisconnected?.Invoke(this, arg);
            return Task.CompletedTask;
        }

        private Task MqttServer_StartedAsync(EventArgs arg)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the two listed username/password pairs pass. Any other pair gets
        /// BadUserNameOrPassword and a log line, and leaving ReasonCode unchanged lets the
        /// connection through.
        /// </summary>
        private Task MqttServer_ValidatingConnectionAsync(MQTTnet.Server.ValidatingConnectionEventArgs arg)
        {
            if (!(arg.UserName == "broker_user" && arg.Password == "<BROKER_PASSWORD>")
                &&
                !(arg.UserName == "JALVEVIK" && arg.Password == "<SERVICE_PASSWORD>"))
            {
                arg.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                Log.Info(arg.ClientId + " Login Failed");
                return Task.CompletedTask;
            }
            return Task.CompletedTask;

        }

        private Task MqttServer_ClientConnectedAsync(ClientConnectedEventArgs arg)
        {
            Log.Info(arg.ClientId + " Connected");
            ClientConnected?.Invoke(this, arg);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Releases the listener thread first, then starts the server stop without awaiting it and
        /// detaches the handlers.
        /// </summary>
        public override bool Stop()
        {
            mqttServerBrokerLock.Set();//解锁
            mqttServer?.StopAsync();
            UnRegisterEvent();
            return base.Stop();
        }

        private void UnRegisterEvent()
        {
            if (mqttServer != null)
            {
                mqttServer.ClientConnectedAsync -= MqttServer_ClientConnectedAsync;
                mqttServer.ValidatingConnectionAsync -= MqttServer_ValidatingConnectionAsync;
                mqttServer.ClientDisconnectedAsync -= MqttServer_ClientDisconnectedAsync;
                mqttServer.StartedAsync -= MqttServer_StartedAsync;
                mqttServer.InterceptingPublishAsync -= MqttServer_InterceptingPublishAsync;
            }
        }
    }
    /// <summary>
    /// Settings the broker reads when its listener thread starts.
    /// </summary>
    public class MqttBrokerConfig : SCADA.CommonLib.ObservableObject
    {
        private int _Port = 1883;
        /// <summary>
        /// Range limits edits to valid TCP ports (1 to 65535), and the setter raises
        /// PropertyChanged only when the value actually changes.
        /// </summary>
        [AutoViewProperty("端口")]
        [Range(1, 65535)]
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
}
