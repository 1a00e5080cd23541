using Newtonsoft.Json.Linq;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SCADA_DAQ.Tests.CommonLib
{
    public class EchoReply
    {
        public string Method { get; set; }
        public string Body { get; set; }
    }

    public class WebApiHelperTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Answers one request: 200 with {Method, Body} as JSON, or the given status code.
        /// </summary>
        private static Task ServeOnce(HttpListener listener, int status = 200)
        {
            return Task.Run(() =>
            {
                var ctx = listener.GetContext();
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var reply = Encoding.UTF8.GetBytes(status == 200
                    ? JsonHelper.JsonSerialize(new EchoReply { Method = ctx.Request.HttpMethod, Body = body })
                    : "boom");
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.Close();
            });
        }

        [Fact]
        public void PostSendsJsonAndReturnsTheTypedEnvelope()
        {
            var url = $"http://127.0.0.1:{FreePort()}/api/test/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();

                var served = ServeOnce(listener);
                var response = new WebApiHelper(url) { Timeout = 5000 }.POST<EchoReply>(new { Name = "测试", Count = 2 });
                served.Wait(5000);
                Assert.True(response.IsSucceed, response.Error?.Message);
                Assert.Equal("POST", response.Data.Method);
                var sent = JObject.Parse(response.Data.Body);
                Assert.Equal("测试", (string)sent["Name"]);
                Assert.Equal(2, (int)sent["Count"]);
                EchoReply typed = response;
                Assert.Same(response.Data, typed);

                served = ServeOnce(listener, 500);
                var failed = new WebApiHelper(url) { Timeout = 5000 }.POST<EchoReply>(new { Name = "x" });
                served.Wait(5000);
                Assert.False(failed.IsSucceed);
                Assert.Equal(500, failed.Error.Code);
                Assert.Null(failed.Data);
            }
        }

        [Fact]
        public void UnreachableServerIsReportedAsFailure()
        {
            var response = new WebApiHelper($"http://127.0.0.1:{FreePort()}/") { Timeout = 3000, OutputLog = false }.POST<object>(new { A = 1 });
            Assert.False(response.IsSucceed);
            Assert.False(string.IsNullOrEmpty(response.Error?.Message));
        }
    }
}
