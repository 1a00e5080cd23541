// Replacement for Fleck's WebSocketServer (the Fleck WebSocket library is not served for net48, and Mono's
// HttpListener has no WebSocket support). Listens on a TcpListener; each accepted socket becomes a
// WebSocketConnection that does the HTTP upgrade and the RFC 6455 framing itself.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Fleck
{
    public class WebSocketServer : IDisposable
    {
        private readonly IPAddress _locationIP;
        private TcpListener _listener;
        private Action<IWebSocketConnection> _config;
        private volatile bool _disposed;

        public WebSocketServer(string location, bool supportDualStack = true)
        {
            var uri = new Uri(location);
            _location = location;
            Port = uri.Port;
            _locationIP = ParseIPAddress(uri);
        }

        private readonly string _location;
        private int Port { get; set; }
        public bool RestartAfterListenError { get; set; }

        private static IPAddress ParseIPAddress(Uri uri)
        {
            string host = uri.Host;
            if (host == "0.0.0.0")
                return IPAddress.Any;
            if (host == "[::]" || host == "::")
                return IPAddress.IPv6Any;
            if (IPAddress.TryParse(host.Trim('[', ']'), out var address))
                return address;
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
                return IPAddress.Loopback;
            throw new FormatException("Failed to parse the IP address part of the location. Please make sure you specify a valid IP address.");
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            _config = config;
            _listener = new TcpListener(_locationIP, Port);
            _listener.Start(100);
            if (Port == 0)
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            FleckLog.Info("Server started at " + _location + " (actual port " + Port + ")");
            ListenForClients(_listener);
        }

        private void ListenForClients(TcpListener listener)
        {
            Task.Run(async () =>
            {
                while (!_disposed)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        if (_disposed)
                            return;
                        FleckLog.Error("Listener socket is closed", e);
                        if (RestartAfterListenError)
                        {
                            FleckLog.Info("Listener socket restarting");
                            try
                            {
                                listener.Stop();
                                listener = _listener = new TcpListener(_locationIP, Port);
                                listener.Start(100);
                                FleckLog.Info("Listener socket restarted");
                                continue;
                            }
                            catch (Exception ex)
                            {
                                FleckLog.Error("Listener could not be restarted", ex);
                            }
                        }
                        return;
                    }
                    OnClientConnect(client);
                }
            });
        }

        private void OnClientConnect(TcpClient client)
        {
            FleckLog.Debug(string.Format("Client connected from {0}", client.Client.RemoteEndPoint));
            var connection = new WebSocketConnection(client);
            try
            {
                _config(connection);
            }
            catch (Exception e)
            {
                FleckLog.Error("Connection configuration failed", e);
            }
            connection.StartReceiving();
        }

        public void Dispose()
        {
            _disposed = true;
            _listener?.Stop();
        }
    }
}
