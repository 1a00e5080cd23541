using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SCADA_DAQ.Tests.Core
{
    /// <summary>
    /// A web host on 127.0.0.1 (free port) standing where SystemConfig.WebHost points: records each request
    /// ("METHOD /path?query" and body) and answers with what <see cref="Reply"/> gives (default a succeeded RPC response).
    /// </summary>
    public sealed class LoopbackWebHost : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public int Port { get; }
        public BlockingCollection<(string Request, string Body)> Requests { get; } = new BlockingCollection<(string, string)>();
        public Func<string, string, string> Reply { get; set; } = (request, body) => "{\"IsSucceed\":true,\"Data\":true}";

        public LoopbackWebHost()
        {
            Port = CoreTestApp.FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                string request = context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery;
                Requests.Add((request, body));
                var bytes = Encoding.UTF8.GetBytes(Reply(request, body));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public (string Request, string Body) Next(int timeoutMs = 5000)
        {
            Requests.TryTake(out var item, timeoutMs);
            return item;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
