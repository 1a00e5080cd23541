using SCADA.Comm;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SCADA_DAQ.Plugin.Machine.Comm
{
    [DisplayName("RPC通道")]
    [Description("采用平台的远程通道,IP地址为服务端IP,端口为服务端端口")]
    public class RpcComm : SCADA.Comm.BaseRpcComm
    {
        public RpcComm(string ip, int port)
        {
            CommType = "RPC";
            IPAddress = ip;
            Port = port;
            url = new Uri($"ws://{ip}:{port}");
            webSocket = new ClientWebSocket();
            // RespondTimeOut and MinInterval are read as they stand during construction.
            CommInfo = $"WebSocket:{IPAddress}:{port}({RespondTimeOut},{MinInterval})";
            BeginConnect();
        }

        /// <summary>
        /// Set under the lock but cleared without it when an attempt ends.
        /// </summary>
        private bool IsTryConnecting { get; set; }
        private ClientWebSocket webSocket = null;

        private Uri url;
        private CancellationTokenSource cancleConnect;

        internal virtual void BeginConnect()
        {
            // Check-and-set under the lock, so concurrent callers start one attempt; a call made
            // while an attempt is running returns at once.
            lock (this)
            {
                if (!IsTryConnecting)
                    IsTryConnecting = true;
                else
                    return;
            }
            // Each attempt gets a new token source, and Pause cancels the latest one.
            cancleConnect = new CancellationTokenSource();
            Task.Run(async () =>
            {
                try
                {
                    // When already connected and not paused, the code falls through to the 3 s
                    // wait below before clearing the flag.
                    if (ConnectState != ConnectStates.Connected)
                    {
                        OnBeginConnect();
                        lock (this)
                        {
                            // A ClientWebSocket cannot connect a second time, so any socket past
                            // state None is disposed and replaced before ConnectAsync.
                            if (webSocket.State != WebSocketState.None)
                            {
                                webSocket.Dispose();
                                webSocket = new ClientWebSocket();
                            }
                        }
                        await webSocket.ConnectAsync(url, cancleConnect.Token);
                        // A success clears the flag and returns without the retry wait.
                        if (webSocket.State == WebSocketState.Open)
                        {
                            ConnectState = ConnectStates.Connected;
                            IsTryConnecting = false;
                            return;
                        }
                    }
                    if (IsPaused)
                    {
                        IsTryConnecting = false;
                        return;
                    }
                }
                catch (Exception ex)
                {
                }
                // After a failure the code waits 3 s, then clears the flag so a later call can
                // try again. Cancelling during this wait ends the wait early.
                try
                {
                    await Task.Delay(3000, cancleConnect.Token);
                }
                catch (OperationCanceledException)
                {
                }
                IsTryConnecting = false;
            });
        }

        public override void Pause()
        {
            // Cancelling makes a pending ConnectAsync throw, which the catch swallows, and ends
            // the retry wait at once. Resume does nothing, so the next attempt comes from an
            // RpcCall that finds the socket closed.
            cancleConnect.Cancel();
        }

        public override void Resume()
        {
        }

        /// <summary>
        /// Counts the route as working if Ping.Send returns, whatever the reply status, so a host
        /// that drops ping is still read; only an exception makes it false.
        /// </summary>
        public override bool RouteOK()
        {
            var post = new System.Net.NetworkInformation.Ping();
            try
            {
                post.Send(IPAddress);
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Runs after base.Dispose; RpcCall checks IsDisposed and then stops starting new
            // connections.
            cancleConnect?.Cancel();
        }

        /// <summary>
        /// The lock keeps one request and its reply together on the socket. A socket that is not
        /// open returns default(T) and starts a new connection.
        /// </summary>
        public override T RpcCall<T>(string methodName, object[] paras = null, int timeout = 3000)
        {
            lock (this)
            {
                if (webSocket.State == WebSocketState.Open)
                {
                    RpcRequest req;
                    req = new RpcRequest
                    {
                        RpcPara = new RpcPara
                        {
                            Method = methodName,
                            Paras = paras
                        }
                    };
                    // JSON, then UTF-8 bytes, then gzip, sent as one binary message.
                    var data = GzipHelper.Compress(Encoding.UTF8.GetBytes(JsonHelper.JsonSerialize(req)));
                    ArraySegment<byte> arraySegment = new ArraySegment<byte>(data);
                    // Waits at most 1 s for the send to finish, then goes on to receive either
                    // way.
                    webSocket.SendAsync(arraySegment, WebSocketMessageType.Binary, true, new CancellationToken()).Wait(1000);
                    {
                        // 102,400-byte buffer. Longer replies come in several reads that the loop
                        // appends until EndOfMessage; a 250,000-byte reply needs at least three.
                        int blockSize = 1024 * 100;
                        ArraySegment<byte> receiveBuffer = new ArraySegment<byte>(new byte[blockSize]);
                        List<byte> msg = new List<byte>();
                        WebSocketReceiveResult receiveResponse;
                        // The timeout covers the whole reply, all reads together, not each read
                        // (3000 ms by default).
                        using (var receiveTimeout = new CancellationTokenSource(timeout))
                        {
                            do
                            {
                                // The receive is cancelled once the timeout has passed, and the
                                // call then returns default(T).
                                try
                                {
                                    receiveResponse = webSocket.ReceiveAsync(receiveBuffer, receiveTimeout.Token).GetAwaiter().GetResult();
                                }
                                catch (OperationCanceledException)
                                {
                                    return default;
                                }
                                // The buffer is reused, so only the first Count bytes belong to
                                // this read.
                                msg.AddRange(receiveBuffer.Array.Take(receiveResponse.Count));
                            } while (receiveResponse?.EndOfMessage == false);
                        }
                        var resp = Encoding.UTF8.GetString(GzipHelper.DeCompress(msg.ToArray()));
                        var ret = JsonHelper.JsonDeserialize<RpcResponse<T>>(resp);
                        return ret.Data;
                    }
                }
                // Not open: never connected, closed, or aborted by a receive timeout. A new
                // connection is tried, one attempt at a time.
                if (!IsDisposed)
                {
                    // Marking the state unconnected makes the new attempt call ConnectAsync
                    // instead of skipping it.
                    ConnectState = ConnectStates.UnConnected;
                    BeginConnect();
                }
                return default;
            }
        }

        public override bool SendBytes(IEnumerable<byte> bytes)
        {
            return true;
        }
    }
}
