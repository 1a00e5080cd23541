using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SCADA_DAQ.Tests.Drivers
{
    /// <summary>
    /// A scripted TCP peer on 127.0.0.1 (port from 0). Each received chunk is appended to a buffer;
    /// the handler takes whole frames off the front and returns the reply (null while incomplete).
    /// </summary>
    internal sealed class LoopbackPeer : IDisposable
    {
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Func<List<byte>, byte[]> _handler;
        readonly CancellationTokenSource _cts = new CancellationTokenSource();
        readonly List<TcpClient> _clients = new List<TcpClient>();

        public LoopbackPeer(Func<List<byte>, byte[]> handler)
        {
            _handler = handler;
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        async Task AcceptLoop()
        {
            while (!_cts.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_clients)
                    _clients.Add(client);
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var buffer = new List<byte>();
            var chunk = new byte[4096];
            try
            {
                while (!_cts.IsCancellationRequested)
                {
                    int n = stream.Read(chunk, 0, chunk.Length);
                    if (n <= 0)
                        return;
                    for (int i = 0; i < n; i++)
                        buffer.Add(chunk[i]);
                    byte[] reply;
                    while (buffer.Count > 0 && (reply = _handler(buffer)) != null)
                    {
                        if (reply.Length > 0)
                            stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            _cts.Cancel();
            _listener.Stop();
            lock (_clients)
                _clients.ForEach(t => t.Close());
        }

        /// <summary>
        /// Polls until the condition holds or the timeout ends.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                if (condition())
                    return true;
                Thread.Sleep(20);
            }
            return condition();
        }
    }
}
