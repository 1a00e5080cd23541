// Part of the System.Web.Http.SelfHost stand-in (stubs/): a Web API HttpServer fed by an HttpListener
// (HttpListenerBridge), standing in for Microsoft.AspNet.WebApi.SelfHost's HttpSelfHostServer.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace System.Web.Http.SelfHost
{
    public sealed class HttpSelfHostServer : HttpServer
    {
        private readonly HttpSelfHostConfiguration _configuration;
        private HttpListenerBridge _bridge;
        private readonly object _lock = new object();

        public HttpSelfHostServer(HttpSelfHostConfiguration configuration)
            : base(configuration)
        {
            _configuration = configuration;
        }

        public HttpSelfHostServer(HttpSelfHostConfiguration configuration, HttpMessageHandler dispatcher)
            : base(configuration, dispatcher)
        {
            _configuration = configuration;
        }

        /// <summary>Starts listening on the configuration's base address.</summary>
        public Task OpenAsync()
        {
            return Task.Run(() =>
            {
                lock (_lock)
                {
                    if (_bridge != null) throw new InvalidOperationException("The server is already open.");
                    var bridge = new HttpListenerBridge(new[] { _configuration.ListenerPrefix }, this);
                    try
                    {
                        bridge.Start();
                    }
                    catch
                    {
                        bridge.Dispose();
                        throw;
                    }
                    _bridge = bridge;
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_lock)
                {
                    _bridge?.Dispose();
                    _bridge = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
