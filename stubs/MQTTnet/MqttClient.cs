// Plain stand-in for MQTTnet 4.x's client side (MQTTnet.Client: IMqttClient, MqttClientOptionsBuilder, the
// subscribe/unsubscribe/publish options and results, the connect/disconnect/message event arguments); MQTTnet is not
// served for net48. A client "connects" to the in-process MqttServer registered under the port given to
// WithTcpServer (the host must name this machine); no bytes go over a network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Adapter;
using MQTTnet.Packets;
using MQTTnet.Server;

namespace MQTTnet.Client
{
    public class MqttClientCredentials
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class MqttClientOptions
    {
        public string Server { get; set; }
        public int Port { get; set; } = 1883;
        public string ClientId { get; set; }
        public MqttClientCredentials Credentials { get; set; }
        public TimeSpan KeepAlivePeriod { get; set; } = TimeSpan.FromSeconds(15);
    }

    public class MqttClientOptionsBuilder
    {
        private readonly MqttClientOptions _options = new MqttClientOptions();

        public MqttClientOptionsBuilder WithTcpServer(string server, int? port = null)
        {
            _options.Server = server;
            _options.Port = port ?? 1883;
            return this;
        }

        public MqttClientOptionsBuilder WithCredentials(string username, string password)
        {
            _options.Credentials = new MqttClientCredentials { UserName = username, Password = password };
            return this;
        }

        public MqttClientOptionsBuilder WithClientId(string value)
        {
            _options.ClientId = value;
            return this;
        }

        /// <summary>The broker keeps no sessions between connections: every session is clean.</summary>
        public MqttClientOptionsBuilder WithCleanSession(bool value = true)
        {
            return this;
        }

        public MqttClientOptions Build()
        {
            if (string.IsNullOrEmpty(_options.Server))
                throw new InvalidOperationException("A channel must be set.");
            return _options;
        }
    }

    public enum MqttClientConnectResultCode
    {
        Success = 0,
        BadUserNameOrPassword = 134
    }

    public class MqttClientConnectResult
    {
        public MqttClientConnectResultCode ResultCode { get; internal set; }
        public string AssignedClientIdentifier { get; internal set; }
        public ushort? ServerKeepAlive { get; internal set; }
    }

    public class MqttClientConnectedEventArgs : EventArgs
    {
        public MqttClientConnectedEventArgs(MqttClientConnectResult connectResult)
        {
            ConnectResult = connectResult;
        }

        public MqttClientConnectResult ConnectResult { get; }
    }

    public class MqttClientDisconnectedEventArgs : EventArgs
    {
        public MqttClientConnectResult ConnectResult { get; internal set; }
        public Exception Exception { get; internal set; }
        public string ReasonString { get; internal set; }
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage applicationMessage)
        {
            ApplicationMessage = applicationMessage;
        }

        public MqttApplicationMessage ApplicationMessage { get; }
    }

    public class MqttClientSubscribeOptions
    {
        public List<MqttTopicFilter> TopicFilters { get; set; } = new List<MqttTopicFilter>();
    }

    public class MqttClientUnsubscribeOptions
    {
        public List<string> TopicFilters { get; set; } = new List<string>();
    }

    public class MqttClientDisconnectOptions
    {
    }

    public enum MqttClientSubscribeResultCode
    {
        GrantedQoS0 = 0,
        GrantedQoS1 = 1,
        GrantedQoS2 = 2,
        TopicFilterInvalid = 143
    }

    public class MqttClientSubscribeResultItem
    {
        public MqttClientSubscribeResultItem(MqttClientSubscribeResultCode resultCode)
        {
            ResultCode = resultCode;
        }

        public MqttClientSubscribeResultCode ResultCode { get; }
    }

    public class MqttClientSubscribeResult
    {
        public MqttClientSubscribeResult(IReadOnlyCollection<MqttClientSubscribeResultItem> items)
        {
            Items = items;
        }

        public IReadOnlyCollection<MqttClientSubscribeResultItem> Items { get; }
    }

    public enum MqttClientUnsubscribeResultCode
    {
        Success = 0,
        NoSubscriptionExisted = 17
    }

    public class MqttClientUnsubscribeResultItem
    {
        public MqttClientUnsubscribeResultItem(MqttClientUnsubscribeResultCode resultCode)
        {
            ResultCode = resultCode;
        }

        public MqttClientUnsubscribeResultCode ResultCode { get; }
    }

    public class MqttClientUnsubscribeResult
    {
        public MqttClientUnsubscribeResult(IReadOnlyCollection<MqttClientUnsubscribeResultItem> items)
        {
            Items = items;
        }

        public IReadOnlyCollection<MqttClientUnsubscribeResultItem> Items { get; }
    }

    public class MqttClientPublishResult
    {
    }

    public class MqttClientNotConnectedException : Exception
    {
        public MqttClientNotConnectedException() : base("The MQTT client is not connected.") { }
    }

    public interface IMqttClient
    {
        bool IsConnected { get; }
        event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;
        event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;
        event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;
        Task<MqttClientConnectResult> ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken = default);
        Task DisconnectAsync(MqttClientDisconnectOptions options, CancellationToken cancellationToken = default);
        Task<MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken = default);
        Task<MqttClientSubscribeResult> SubscribeAsync(MqttClientSubscribeOptions options, CancellationToken cancellationToken = default);
        Task<MqttClientUnsubscribeResult> UnsubscribeAsync(MqttClientUnsubscribeOptions options, CancellationToken cancellationToken = default);
    }

    public static class MqttClientExtensions
    {
        public static Task DisconnectAsync(this IMqttClient client)
        {
            return client.DisconnectAsync(new MqttClientDisconnectOptions(), CancellationToken.None);
        }
    }

    public class MqttClient : IMqttClient
    {
        private readonly object _deliveryLock = new object();
        private Task _deliveryTail = Task.FromResult(true);
        private MqttServer _server;
        private MqttClientConnectResult _connectResult;

        public bool IsConnected => _server != null;
        internal string ClientId { get; set; }

        public event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;
        public event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;
        public event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;

        private static bool IsLocalHost(string host)
        {
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
                return true;
            if (!IPAddress.TryParse(host, out var address))
                return false;
            if (IPAddress.IsLoopback(address) || address.Equals(IPAddress.Any) || address.Equals(IPAddress.IPv6Any))
                return true;
            try
            {
                return Dns.GetHostAddresses(Dns.GetHostName()).Contains(address);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<MqttClientConnectResult> ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken = default)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (IsConnected)
                throw new InvalidOperationException("It is not allowed to connect with a server after the connection is established.");
            cancellationToken.ThrowIfCancellationRequested();
            MqttServer server = IsLocalHost(options.Server) ? InProcessRegistry.Find(options.Port) : null;
            if (server == null)
            {
                var exception = new MqttCommunicationException($"Error while connecting with host '{options.Server}:{options.Port}'.");
                await RaiseAsync(DisconnectedAsync, new MqttClientDisconnectedEventArgs
                {
                    Exception = exception,
                    ReasonString = exception.Message
                }).ConfigureAwait(false);
                throw exception;
            }
            var result = await server.ConnectAsync(this, options).ConfigureAwait(false);
            if (result.ResultCode != MqttClientConnectResultCode.Success)
            {
                var exception = new MqttConnectingFailedException($"Connecting with MQTT server failed ({result.ResultCode}).");
                await RaiseAsync(DisconnectedAsync, new MqttClientDisconnectedEventArgs
                {
                    ConnectResult = result,
                    Exception = exception,
                    ReasonString = exception.Message
                }).ConfigureAwait(false);
                throw exception;
            }
            _connectResult = result;
            _server = server;
            await RaiseAsync(ConnectedAsync, new MqttClientConnectedEventArgs(result)).ConfigureAwait(false);
            return result;
        }

        public async Task DisconnectAsync(MqttClientDisconnectOptions options, CancellationToken cancellationToken = default)
        {
            var server = Interlocked.Exchange(ref _server, null);
            if (server == null)
                return;
            await server.DisconnectAsync(this).ConfigureAwait(false);
            await RaiseAsync(DisconnectedAsync, new MqttClientDisconnectedEventArgs
            {
                ConnectResult = _connectResult
            }).ConfigureAwait(false);
        }

        internal async Task OnServerDisconnectAsync(string reason)
        {
            if (Interlocked.Exchange(ref _server, null) == null)
                return;
            await RaiseAsync(DisconnectedAsync, new MqttClientDisconnectedEventArgs
            {
                ConnectResult = _connectResult,
                Exception = new MqttCommunicationException(reason),
                ReasonString = reason
            }).ConfigureAwait(false);
        }

        private MqttServer GetServer()
        {
            return _server ?? throw new MqttClientNotConnectedException();
        }

        public Task<MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken = default)
        {
            if (applicationMessage == null) throw new ArgumentNullException(nameof(applicationMessage));
            return GetServer().PublishAsync(this, applicationMessage);
        }

        public Task<MqttClientSubscribeResult> SubscribeAsync(MqttClientSubscribeOptions options, CancellationToken cancellationToken = default)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            return Task.FromResult(GetServer().Subscribe(this, options.TopicFilters ?? new List<MqttTopicFilter>()));
        }

        public Task<MqttClientUnsubscribeResult> UnsubscribeAsync(MqttClientUnsubscribeOptions options, CancellationToken cancellationToken = default)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            return Task.FromResult(GetServer().Unsubscribe(this, options.TopicFilters ?? new List<string>()));
        }

        /// <summary>Queues a message for the receive handlers; messages reach them one at a time, in order.</summary>
        internal void Deliver(MqttApplicationMessage message)
        {
            lock (_deliveryLock)
            {
                _deliveryTail = _deliveryTail.ContinueWith(async _ =>
                {
                    try
                    {
                        await RaiseAsync(ApplicationMessageReceivedAsync, new MqttApplicationMessageReceivedEventArgs(message)).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError(ex.ToString());
                    }
                }, TaskScheduler.Default).Unwrap();
            }
        }

        private static async Task RaiseAsync<T>(Func<T, Task> handlers, T args)
        {
            if (handlers == null)
                return;
            foreach (Func<T, Task> handler in handlers.GetInvocationList())
            {
                await handler(args).ConfigureAwait(false);
            }
        }
    }
}
