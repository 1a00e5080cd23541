using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;
using SCADA_DAQ.Plugin.Core.Service;
using System;
using System.IO;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.Core
{
    [Collection("Core")]
    public class WebSocketAndRedundancyTests
    {
        public class EchoTarget
        {
            public string WsEcho(string text) => "echo:" + text;
        }

        private static async Task<(WebSocketMessageType, byte[])> Receive(ClientWebSocket client)
        {
            var buffer = new byte[65536];
            var stream = new MemoryStream();
            WebSocketReceiveResult result;
            using (var cts = new CancellationTokenSource(5000))
            {
                do
                {
                    result = await client.ReceiveAsync(new ArraySegment<byte>(buffer), cts.Token);
                    stream.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
            }
            return (result.MessageType, stream.ToArray());
        }

        /// <summary>Gzip JSON RPC request in a binary frame → gzip JSON response; Publish broadcasts text.</summary>
        [Fact]
        public async Task WebSocketRpcAndPublish()
        {
            using (var app = new CoreTestApp())
            {
                var target = new EchoTarget();
                RpcService.GetInstance().Regiseter(target);
                int port = CoreTestApp.FreePort();
                var server = CoreServices.Start<WebSocketServer>(app, "{\"Port\":" + port + "}");
                var client = new ClientWebSocket();
                try
                {
                    for (int i = 0; client.State != WebSocketState.Open; i++)
                    {
                        try { await client.ConnectAsync(new Uri($"ws://127.0.0.1:{port}"), CancellationToken.None); }
                        catch (Exception) when (i < 20) { client = new ClientWebSocket(); await Task.Delay(100); }
                    }
                    var request = JsonHelper.JsonSerialize(new { RequestId = "r1", RpcPara = new { Method = "WsEcho", Paras = new[] { "hi" } } });
                    await client.SendAsync(new ArraySegment<byte>(GzipHelper.Compress(Encoding.UTF8.GetBytes(request))), WebSocketMessageType.Binary, true, CancellationToken.None);
                    var (type, data) = await Receive(client);
                    Assert.Equal(WebSocketMessageType.Binary, type);
                    var response = JObject.Parse(Encoding.UTF8.GetString(GzipHelper.DeCompress(data)));
                    Assert.True((bool)response["IsSucceed"]);
                    Assert.Equal("echo:hi", (string)response["Data"]);
                    Assert.Equal("r1", (string)response["RequestId"]);

                    server.Publish(new[] { "all" }, "broadcast");
                    (type, data) = await Receive(client);
                    Assert.Equal(WebSocketMessageType.Text, type);
                    Assert.Equal("broadcast", Encoding.UTF8.GetString(data));
                }
                finally
                {
                    RpcService.GetInstance().UnRegister(target);
                    server.Stop();
                    client.Dispose();
                }
            }
        }

        private static Redundancy NewNode(CoreTestApp app, int localPort, int remotePort)
        {
            var node = (Redundancy)Activator.CreateInstance(typeof(Redundancy), true);
            return CoreServices.Start(app, "{\"LocalPort\":" + localPort + ",\"RemoteAddress\":\"127.0.0.1\",\"RemotePort\":" + remotePort + "}", node);
        }

        private static bool WaitFor(Func<bool> condition, int ms)
        {
            var until = DateTime.Now.AddMilliseconds(ms);
            while (!condition() && DateTime.Now < until)
                Thread.Sleep(50);
            return condition();
        }

        /// <summary>Two nodes on 127.0.0.1 — the first runs, the second stands by, and takes over when the first goes.</summary>
        [Fact]
        public void RedundancyMasterStandbySwitch()
        {
            using (var app = new CoreTestApp())
            {
                int portA = CoreTestApp.FreePort(), portB = CoreTestApp.FreePort();
                var a = NewNode(app, portA, portB);
                Redundancy b = null;
                bool aStopped = false;
                try
                {
                    Assert.True(WaitFor(() => a.RedundancyState == RedundancyStates.Running, 3000), $"{a.RedundancyState}");
                    b = NewNode(app, portB, portA);
                    Assert.True(WaitFor(() => b.RedundancyState == RedundancyStates.Standby, 5000), $"{b.RedundancyState}");
                    Thread.Sleep(3500); // a reconnects to b and sees it standing by
                    Assert.Equal(RedundancyStates.Running, a.RedundancyState);
                    Assert.Equal(RedundancyStates.Standby, b.RedundancyState);

                    a.Stop();
                    aStopped = true;
                    Assert.True(WaitFor(() => b.RedundancyState == RedundancyStates.Running, 5000), $"{b.RedundancyState}");
                }
                finally
                {
                    if (!aStopped)
                        a.Stop();
                    b?.Stop();
                }
            }
        }
    }
}
