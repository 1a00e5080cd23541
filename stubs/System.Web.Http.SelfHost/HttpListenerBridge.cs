// Part of the System.Web.Http.SelfHost stand-in (stubs/): the HttpListener front end that turns each request into an
// HttpRequestMessage, passes it to any HttpMessageHandler (Web API's HttpServer, or an OWIN stand-in's pipeline) and
// writes the HttpResponseMessage back. Shared by HttpSelfHostServer and the Microsoft.Owin.Hosting stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Hosting;

namespace System.Web.Http.SelfHost
{
    /// <summary>
    /// Listens on the given HttpListener prefixes (e.g. "http://localhost:7788/", "http://+:7888/") and hands every
    /// request to <c>handler</c>. The HttpListenerContext of a request is in its Properties under <see cref="ContextKey"/>.
    /// </summary>
    public class HttpListenerBridge : IDisposable
    {
        /// <summary>Request property key holding the <see cref="HttpListenerContext"/>.</summary>
        public const string ContextKey = "System.Net.HttpListenerContext";

        private readonly HttpListener _listener = new HttpListener();
        private readonly HttpMessageInvoker _invoker;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private int _disposed;

        public HttpListenerBridge(IEnumerable<string> prefixes, HttpMessageHandler handler)
        {
            if (prefixes == null) throw new ArgumentNullException(nameof(prefixes));
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            foreach (var prefix in prefixes)
            {
                _listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            }
            // The handler's lifetime belongs to the caller.
            _invoker = new HttpMessageInvoker(handler, false);
        }

        /// <summary>Binds the prefixes (throws HttpListenerException when a port is taken) and starts accepting.</summary>
        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (!_cts.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // The listener was stopped or closed.
                    if (_cts.IsCancellationRequested || !_listener.IsListening) return;
                    continue;
                }
                var _ = Task.Run(() => ProcessRequestAsync(context));
            }
        }

        private async Task ProcessRequestAsync(HttpListenerContext context)
        {
            try
            {
                using (var request = CreateRequest(context))
                using (var response = await _invoker.SendAsync(request, _cts.Token).ConfigureAwait(false))
                {
                    await WriteResponseAsync(context.Response, response).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    var body = System.Text.Encoding.UTF8.GetBytes(ex.Message);
                    context.Response.ContentType = "text/plain; charset=utf-8";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception)
                {
                    // The connection is gone.
                }
            }
            finally
            {
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        private static HttpRequestMessage CreateRequest(HttpListenerContext context)
        {
            var listenerRequest = context.Request;
            var request = new HttpRequestMessage(new HttpMethod(listenerRequest.HttpMethod), listenerRequest.Url);
            if (listenerRequest.ProtocolVersion != null) request.Version = listenerRequest.ProtocolVersion;
            request.Content = new StreamContent(listenerRequest.InputStream);
            foreach (string name in listenerRequest.Headers.AllKeys)
            {
                var values = listenerRequest.Headers.GetValues(name);
                if (values == null) continue;
                if (!request.Headers.TryAddWithoutValidation(name, values))
                {
                    request.Content.Headers.TryAddWithoutValidation(name, values);
                }
            }
            request.Properties[ContextKey] = context;
            request.Properties[HttpPropertyKeys.IsLocalKey] = new Lazy<bool>(() => listenerRequest.IsLocal);
            return request;
        }

        private static async Task WriteResponseAsync(HttpListenerResponse listenerResponse, HttpResponseMessage response)
        {
            listenerResponse.StatusCode = (int)response.StatusCode;
            if (!string.IsNullOrEmpty(response.ReasonPhrase)) listenerResponse.StatusDescription = response.ReasonPhrase;
            CopyHeaders(listenerResponse, response.Headers);
            byte[] body = null;
            if (response.Content != null)
            {
                CopyHeaders(listenerResponse, response.Content.Headers);
                body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
            listenerResponse.ContentLength64 = body?.Length ?? 0;
            if (body != null && body.Length > 0)
            {
                await listenerResponse.OutputStream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
            }
        }

        private static void CopyHeaders(HttpListenerResponse listenerResponse, IEnumerable<KeyValuePair<string, IEnumerable<string>>> headers)
        {
            foreach (var header in headers)
            {
                var name = header.Key;
                var value = string.Join(", ", header.Value);
                if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(name, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                {
                    continue; // The body is written whole with its own length.
                }
                if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    listenerResponse.ContentType = value;
                }
                else if (string.Equals(name, "Connection", StringComparison.OrdinalIgnoreCase))
                {
                    if (header.Value.Any(v => string.Equals(v, "close", StringComparison.OrdinalIgnoreCase))) listenerResponse.KeepAlive = false;
                }
                else
                {
                    try { listenerResponse.AppendHeader(name, value); } catch (ArgumentException) { } // a header HttpListener sets itself
                }
            }
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 1) return;
            _cts.Cancel();
            try
            {
                if (_listener.IsListening) _listener.Stop();
                _listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            _invoker.Dispose();
        }
    }
}
