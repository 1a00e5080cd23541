// Plain stand-in for MQTTnet 4.x's server side (MQTTnet.Server: MqttServerOptionsBuilder, MqttServer and its event
// arguments); MQTTnet is not served for net48. The broker listens on no socket: it registers itself under its
// endpoint port in InProcessRegistry, and in-process MqttClients connecting to that port are validated, get their
// subscriptions and receive the messages published to matching topics (retained messages included).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MQTTnet.Client;
using MQTTnet.Packets;
using MQTTnet.Protocol;

namespace MQTTnet.Server
{
    public class MqttServerTcpEndpointOptions
    {
        public int Port { get; set; } = 1883;
    }

    public class MqttServerOptions
    {
        public MqttServerTcpEndpointOptions DefaultEndpointOptions { get; } = new MqttServerTcpEndpointOptions();
    }

    public class MqttServerOptionsBuilder
    {
        private readonly MqttServerOptions _options = new MqttServerOptions();

        /// <summary>The broker listens on no socket, so the endpoint needs no switching on.</summary>
        public MqttServerOptionsBuilder WithDefaultEndpoint()
        {
            return this;
        }

        public MqttServerOptionsBuilder WithDefaultEndpointPort(int port)
        {
            _options.DefaultEndpointOptions.Port = port;
            return this;
        }

        /// <summary>No socket, so no backlog: connections are handed over in-process.</summary>
        public MqttServerOptionsBuilder WithConnectionBacklog(int value)
        {
            return this;
        }

        public MqttServerOptions Build()
        {
            return _options;
        }
    }

    public class ValidatingConnectionEventArgs : EventArgs
    {
        public string ClientId { get; internal set; }
        public string UserName { get; internal set; }
        public string Password { get; internal set; }
        public MqttConnectReasonCode ReasonCode { get; set; } = MqttConnectReasonCode.Success;
    }

    public class ClientConnectedEventArgs : EventArgs
    {
        public string ClientId { get; internal set; }
    }

    public class ClientDisconnectedEventArgs : EventArgs
    {
        public string ClientId { get; internal set; }
    }

    public class InterceptingPublishEventArgs : EventArgs
    {
        public string ClientId { get; internal set; }
        public MqttApplicationMessage ApplicationMessage { get; internal set; }
    }

    /// <summary>Where in-process brokers are found by their port.</summary>
    internal static class InProcessRegistry
    {
        private static readonly ConcurrentDictionary<int, MqttServer> Servers = new ConcurrentDictionary<int, MqttServer>();

        public static bool TryAdd(int port, MqttServer server) => Servers.TryAdd(port, server);

        public static void Remove(int port, MqttServer server)
        {
            ((ICollection<KeyValuePair<int, MqttServer>>)Servers).Remove(new KeyValuePair<int, MqttServer>(port, server));
        }

        public static MqttServer Find(int port) => Servers.TryGetValue(port, out var server) ? server : null;
    }

    public class MqttServer
    {
        private readonly MqttServerOptions _options;
        private readonly object _sync = new object();
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, MqttApplicationMessage> _retained = new Dictionary<string, MqttApplicationMessage>();

        private class Session
        {
            public MqttClient Client;
            public readonly Dictionary<string, MqttQualityOfServiceLevel> Subscriptions = new Dictionary<string, MqttQualityOfServiceLevel>();
        }

        internal MqttServer(MqttServerOptions options)
        {
            _options = options;
        }

        private bool IsStarted { get; set; }

        public event Func<EventArgs, Task> StartedAsync;
        public event Func<ValidatingConnectionEventArgs, Task> ValidatingConnectionAsync;
        public event Func<ClientConnectedEventArgs, Task> ClientConnectedAsync;
        public event Func<ClientDisconnectedEventArgs, Task> ClientDisconnectedAsync;
        public event Func<InterceptingPublishEventArgs, Task> InterceptingPublishAsync;

        private int Port => _options.DefaultEndpointOptions.Port;

        public async Task StartAsync()
        {
            if (IsStarted)
                throw new InvalidOperationException("The MQTT server is already started.");
            if (!InProcessRegistry.TryAdd(Port, this))
                throw new MqttCommunicationException($"Port {Port} is already used by another in-process MQTT server.");
            IsStarted = true;
            await RaiseAsync(StartedAsync, EventArgs.Empty).ConfigureAwait(false);
        }

        public async Task StopAsync()
        {
            if (!IsStarted)
                return;
            IsStarted = false;
            InProcessRegistry.Remove(Port, this);
            List<Session> sessions;
            lock (_sync)
            {
                sessions = _sessions.Values.ToList();
                _sessions.Clear();
            }
            foreach (var session in sessions)
            {
                await session.Client.OnServerDisconnectAsync("Server is shutting down.").ConfigureAwait(false);
                await RaiseAsync(ClientDisconnectedAsync, new ClientDisconnectedEventArgs
                {
                    ClientId = session.Client.ClientId
                }).ConfigureAwait(false);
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

        internal async Task<MqttClientConnectResult> ConnectAsync(MqttClient client, MqttClientOptions options)
        {
            string clientId = string.IsNullOrEmpty(options.ClientId) ? Guid.NewGuid().ToString("N") : options.ClientId;
            var validation = new ValidatingConnectionEventArgs
            {
                ClientId = clientId,
                UserName = options.Credentials?.UserName,
                Password = options.Credentials?.Password
            };
            await RaiseAsync(ValidatingConnectionAsync, validation).ConfigureAwait(false);
            var result = new MqttClientConnectResult
            {
                ResultCode = (MqttClientConnectResultCode)(int)validation.ReasonCode,
                AssignedClientIdentifier = string.IsNullOrEmpty(options.ClientId) ? clientId : null,
                ServerKeepAlive = (ushort)options.KeepAlivePeriod.TotalSeconds
            };
            if (validation.ReasonCode != MqttConnectReasonCode.Success)
                return result;

            Session previous;
            var session = new Session { Client = client };
            lock (_sync)
            {
                _sessions.TryGetValue(clientId, out previous);
                _sessions[clientId] = session;
            }
            client.ClientId = clientId;
            if (previous != null && !ReferenceEquals(previous.Client, client))
            {
                await previous.Client.OnServerDisconnectAsync("Another client connected with the same client id.").ConfigureAwait(false);
                await RaiseAsync(ClientDisconnectedAsync, new ClientDisconnectedEventArgs
                {
                    ClientId = clientId
                }).ConfigureAwait(false);
            }
            await RaiseAsync(ClientConnectedAsync, new ClientConnectedEventArgs
            {
                ClientId = clientId
            }).ConfigureAwait(false);
            return result;
        }

        internal async Task DisconnectAsync(MqttClient client)
        {
            bool removed = false;
            lock (_sync)
            {
                if (client.ClientId != null && _sessions.TryGetValue(client.ClientId, out var session) && ReferenceEquals(session.Client, client))
                {
                    _sessions.Remove(client.ClientId);
                    removed = true;
                }
            }
            if (removed)
            {
                await RaiseAsync(ClientDisconnectedAsync, new ClientDisconnectedEventArgs
                {
                    ClientId = client.ClientId
                }).ConfigureAwait(false);
            }
        }

        private Session GetSession(MqttClient client)
        {
            if (client.ClientId != null && _sessions.TryGetValue(client.ClientId, out var session) && ReferenceEquals(session.Client, client))
                return session;
            throw new MqttCommunicationException("The client is not connected to this server.");
        }

        internal MqttClientSubscribeResult Subscribe(MqttClient client, IEnumerable<MqttTopicFilter> filters)
        {
            var items = new List<MqttClientSubscribeResultItem>();
            var retained = new List<MqttApplicationMessage>();
            lock (_sync)
            {
                var session = GetSession(client);
                foreach (var filter in filters)
                {
                    if (!IsValidFilter(filter.Topic))
                    {
                        items.Add(new MqttClientSubscribeResultItem(MqttClientSubscribeResultCode.TopicFilterInvalid));
                        continue;
                    }
                    session.Subscriptions[filter.Topic] = filter.QualityOfServiceLevel;
                    items.Add(new MqttClientSubscribeResultItem((MqttClientSubscribeResultCode)(int)filter.QualityOfServiceLevel));
                    retained.AddRange(_retained.Values.Where(m => MqttTopicFilterComparer.IsMatch(m.Topic, filter.Topic)));
                }
            }
            foreach (var message in retained.Distinct())
                client.Deliver(message.Copy(true));
            return new MqttClientSubscribeResult(items);
        }

        internal MqttClientUnsubscribeResult Unsubscribe(MqttClient client, IEnumerable<string> filters)
        {
            var items = new List<MqttClientUnsubscribeResultItem>();
            lock (_sync)
            {
                var session = GetSession(client);
                foreach (var filter in filters)
                {
                    items.Add(new MqttClientUnsubscribeResultItem(session.Subscriptions.Remove(filter ?? "")
                        ? MqttClientUnsubscribeResultCode.Success
                        : MqttClientUnsubscribeResultCode.NoSubscriptionExisted));
                }
            }
            return new MqttClientUnsubscribeResult(items);
        }

        internal async Task<MqttClientPublishResult> PublishAsync(MqttClient client, MqttApplicationMessage message)
        {
            if (string.IsNullOrEmpty(message.Topic) || message.Topic.Contains("+") || message.Topic.Contains("#"))
                throw new MqttProtocolViolationException("The topic of a published message must be set and contain no wildcard.");
            lock (_sync)
            {
                GetSession(client);
            }
            var intercept = new InterceptingPublishEventArgs { ClientId = client.ClientId, ApplicationMessage = message.Copy(message.Retain) };
            await RaiseAsync(InterceptingPublishAsync, intercept).ConfigureAwait(false);

            var published = intercept.ApplicationMessage;
            List<MqttClient> receivers;
            lock (_sync)
            {
                if (published.Retain)
                {
                    if (published.PayloadSegment.Count == 0)
                        _retained.Remove(published.Topic);
                    else
                        _retained[published.Topic] = published.Copy(true);
                }
                receivers = _sessions.Values
                    .Where(s => s.Subscriptions.Keys.Any(f => MqttTopicFilterComparer.IsMatch(published.Topic, f)))
                    .Select(s => s.Client).ToList();
            }
            foreach (var receiver in receivers)
                receiver.Deliver(published.Copy(false));
            return new MqttClientPublishResult();
        }

        private static bool IsValidFilter(string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return false;
            var levels = filter.Split('/');
            for (int i = 0; i < levels.Length; i++)
            {
                if (levels[i].Contains("#") && (levels[i] != "#" || i != levels.Length - 1))
                    return false;
                if (levels[i].Contains("+") && levels[i] != "+")
                    return false;
            }
            return true;
        }
    }
}
