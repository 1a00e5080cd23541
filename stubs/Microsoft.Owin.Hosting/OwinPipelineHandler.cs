// Stub: part of the Microsoft.Owin.Hosting stand-in (Katana's HttpListener server, not served for net48):
// turns the HttpRequestMessage from the HttpListenerBridge into an OWIN environment, runs the pipeline and
// turns the environment's response back into an HttpResponseMessage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Owin.Hosting
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    internal static class OwinKeys
    {
        public const string RequestMethod = "owin.RequestMethod";
        public const string RequestScheme = "owin.RequestScheme";
        public const string RequestPathBase = "owin.RequestPathBase";
        public const string RequestPath = "owin.RequestPath";
        public const string RequestQueryString = "owin.RequestQueryString";
        public const string RequestProtocol = "owin.RequestProtocol";
        public const string RequestHeaders = "owin.RequestHeaders";
        public const string RequestBody = "owin.RequestBody";
        public const string ResponseStatusCode = "owin.ResponseStatusCode";
        public const string ResponseReasonPhrase = "owin.ResponseReasonPhrase";
        public const string ResponseHeaders = "owin.ResponseHeaders";
        public const string ResponseBody = "owin.ResponseBody";
        public const string CallCancelled = "owin.CallCancelled";
        public const string Version = "owin.Version";
        public const string RequestMessage = "System.Net.Http.HttpRequestMessage";
    }

    internal class OwinPipelineHandler : HttpMessageHandler
    {
        readonly AppFunc _app;

        public OwinPipelineHandler(AppFunc app)
        {
            _app = app;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var requestHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (var header in request.Headers.Concat(request.Content?.Headers ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>()))
            {
                requestHeaders[header.Key] = header.Value.ToArray();
            }
            var responseHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            var responseBody = new MemoryStream();
            var env = new Dictionary<string, object>(StringComparer.Ordinal)
            {
                [OwinKeys.Version] = "1.0",
                [OwinKeys.RequestMethod] = request.Method.Method,
                [OwinKeys.RequestScheme] = request.RequestUri.Scheme,
                [OwinKeys.RequestPathBase] = "",
                [OwinKeys.RequestPath] = Uri.UnescapeDataString(request.RequestUri.AbsolutePath),
                [OwinKeys.RequestQueryString] = request.RequestUri.Query.TrimStart('?'),
                [OwinKeys.RequestProtocol] = "HTTP/" + request.Version,
                [OwinKeys.RequestHeaders] = requestHeaders,
                [OwinKeys.RequestBody] = request.Content != null ? await request.Content.ReadAsStreamAsync() : Stream.Null,
                [OwinKeys.ResponseStatusCode] = 200,
                [OwinKeys.ResponseHeaders] = responseHeaders,
                [OwinKeys.ResponseBody] = responseBody,
                [OwinKeys.CallCancelled] = cancellationToken,
                [OwinKeys.RequestMessage] = request,
            };
            foreach (var property in request.Properties)
            {
                env[property.Key] = property.Value;
            }

            await _app(env);

            var response = new HttpResponseMessage((HttpStatusCode)(int)env[OwinKeys.ResponseStatusCode]) { RequestMessage = request };
            if (env.TryGetValue(OwinKeys.ResponseReasonPhrase, out var reason) && reason is string phrase)
            {
                response.ReasonPhrase = phrase;
            }
            response.Content = new ByteArrayContent(responseBody.ToArray());
            response.Content.Headers.Clear();
            foreach (var header in responseHeaders)
            {
                if (!response.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    response.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return response;
        }
    }
}
