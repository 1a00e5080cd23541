using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Protocol;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;
using SCADA_DAQ.Plugin.Core.Service;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using static SCADA_DAQ.Tests.WatchDog.WatchDogFixture;

namespace SCADA_DAQ.Tests.Core
{
    [Collection("Core")]
    public class MqttTests
    {
        public class MqttTarget
        {
            public string MqttEcho(string text) => "mqtt:" + text;
        }

        private static IMqttClient Connect(int port, string user, string password, out MqttClientConnectResult result)
        {
            var client = new MqttFactory().CreateMqttClient();
            var options = new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).WithCredentials(user, password).WithClientId(Guid.NewGuid().ToString()).Build();
            try { result = client.ConnectAsync(options).Result; }
            catch (AggregateException) { result = null; }
            return client;
        }

        /// <summary>
        /// The broker takes only its two logins; MqttService answers an RPC request on JALVEVIK_RpcInvoke/&lt;ComputerId&gt;
        /// with a RemoteControlResponse to the web host; Publish reaches a subscriber; VersionCheckService toasts on DAQ_Update/&lt;product&gt;.
        /// </summary>
        [Fact]
        public void BrokerRpcPublishAndVersionCheck()
        {
            using (var web = new LoopbackWebHost())
            using (var app = new CoreTestApp(web.Port))
            {
                int port = CoreTestApp.FreePort();
                var target = new MqttTarget();
                RpcService.GetInstance().Regiseter(target);
                var broker = CoreServices.Start(app, "{\"Port\":" + port + "}", MqttBroker.Create());
                var service = CoreServices.Start(app, "{\"MqttServer\":\"127.0.0.1\",\"Port\":" + port + ",\"UserName\":\"JALVEVIK\",\"Password\":\"<SERVICE_PASSWORD>\"}", MqttService.Instance);
                var version = CoreServices.Start(app, null, VersionCheckService.Instance);
                IMqttClient client = null;
                try
                {
                    Assert.True(WaitFor(() => service.IsConnected, 5000));
                    var bad = Connect(port, "broker_user", "wrong", out var badResult);
                    Assert.False(bad.IsConnected);
                    client = Connect(port, "broker_user", "<BROKER_PASSWORD>", out var goodResult);
                    Assert.Equal(MqttClientConnectResultCode.Success, goodResult.ResultCode);

                    var request = JsonHelper.JsonSerialize(new { RequestId = "m1", RpcPara = new { Method = "MqttEcho", Paras = new[] { "hi" } } });
                    client.PublishAsync(Message("JALVEVIK_RpcInvoke/" + app.RuntimeInfo.ComputerId, request)).Wait();
                    var (path, body) = web.Next();
                    Assert.Equal("POST /api/RpcInvoke/Invoke", path);
                    var rpc = JObject.Parse(body)["RpcPara"];
                    Assert.Equal("RemoteControlResponse", (string)rpc["Method"]);
                    Assert.Equal("m1", (string)rpc["Paras"][0]["RequestId"]);
                    Assert.Equal("mqtt:hi", (string)rpc["Paras"][0]["Data"]);

                    string received = null;
                    client.ApplicationMessageReceivedAsync += e => { received = e.ApplicationMessage.Topic + "=" + Encoding.UTF8.GetString(e.ApplicationMessage.PayloadSegment.ToArray()); return System.Threading.Tasks.Task.CompletedTask; };
                    client.SubscribeAsync(new MqttClientSubscribeOptions { TopicFilters = { new MqttTopicFilterBuilder().WithTopic("scada/#").Build() } }).Wait();
                    service.Publish("scada/test", new { V = 1 });
                    Assert.True(WaitFor(() => received != null, 5000));
                    Assert.Equal("scada/test={\"V\":1}", received);

                    bool updated = false;
                    version.VersionIsUpdated += (s, e) => updated = true;
                    client.PublishAsync(Message("DAQ_Update/SCADA_DAQ", "{\"MainFileVersion\":\"2.0.0\",\"UpdateContent\":\"fix\"}")).Wait();
                    Assert.True(WaitFor(() => updated, 5000));
                    Assert.Contains(app.Toasts, t => t.Contains("产品已更新:2.0.0") && t.Contains("fix"));
                }
                finally
                {
                    client?.DisconnectAsync().Wait();
                    version.Stop();
                    service.Stop();
                    broker.Stop();
                    RpcService.GetInstance().UnRegister(target);
                }
            }
        }

        private static MqttApplicationMessage Message(string topic, string payload)
        {
            var bytes = Encoding.UTF8.GetBytes(payload);
            return new MqttApplicationMessage { Topic = topic, PayloadSegment = new ArraySegment<byte>(bytes) };
        }
    }
}
