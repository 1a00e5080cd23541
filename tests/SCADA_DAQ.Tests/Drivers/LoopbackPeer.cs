using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// Test classes run one at a time: under Mono the test host's thread pool grows slowly, and classes that started
// programs and servers side by side on a busy machine starved it for minutes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// net48 lacks this attribute; the compiler recognises it by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace SCADA_DAQ.Tests.Drivers
{
    /// <summary>
    /// Driver tests open links that reconnect and wait on replies; they run one class at a time.
    /// </summary>
    [CollectionDefinition("Drivers", DisableParallelization = true)]
    public class DriversCollection
    {
    }

    internal static class ThreadPoolSetup
    {
        /// <summary>
        /// The links block pool threads (route checks sleep, replies are awaited); under Mono the pool
        /// grows slowly, so socket callbacks would wait behind them when test classes run in parallel.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            ThreadPool.SetMinThreads(64, 64);
        }
    }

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
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        void AcceptLoop()
        {
            while (!_cts.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_clients)
                    _clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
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
        /// Waits until the link reports Connected. The socket links publish ConnectState just before
        /// they install the socket, so a short settle follows.
        /// </summary>
        public static bool WaitConnected(SCADA.Comm.IComm comm)
        {
            var ok = WaitFor(() => comm.ConnectState == SCADA.CommonLib.ConnectStates.Connected);
            Thread.Sleep(100);
            return ok;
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
