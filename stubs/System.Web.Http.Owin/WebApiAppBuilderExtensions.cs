// Stub: stands in for Owin.WebApiAppBuilderExtensions from Microsoft.AspNet.WebApi.Owin (not served for net48).
// UseWebApi puts a Web API HttpServer for the configuration into the OWIN pipeline: the OWIN request becomes an
// HttpRequestMessage, the HttpResponseMessage is written back to the OWIN response; a 404 for which no route
// matched goes on to the next middleware, as in Web API's HttpMessageHandlerAdapter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Hosting;

namespace Owin
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }
            var server = new HttpServer(configuration);
            if (builder.Properties.TryGetValue("host.OnAppDisposing", out var token) && token is CancellationToken onAppDisposing)
            {
                onAppDisposing.Register(server.Dispose);
            }
            var invoker = new HttpMessageInvoker(server, false);
            Func<AppFunc, AppFunc> middleware = next => async env =>
            {
                using (var request = CreateRequest(env))
                {
                    var cancel = env.TryGetValue("owin.CallCancelled", out var c) && c is CancellationToken ct ? ct : CancellationToken.None;
                    using (var response = await invoker.SendAsync(request, cancel))
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound && request.Properties.ContainsKey(HttpPropertyKeys.NoRouteMatched))
                        {
                            await next(env);
                            return;
                        }
                        await WriteResponse(env, response);
                    }
                }
            };
            return builder.Use(middleware);
        }

        static HttpRequestMessage CreateRequest(IDictionary<string, object> env)
        {
            var headers = (IDictionary<string, string[]>)env["owin.RequestHeaders"];
            var host = headers.TryGetValue("Host", out var h) && h.Length > 0 ? h[0] : "localhost";
            var query = (string)env["owin.RequestQueryString"];
            var uri = new Uri((string)env["owin.RequestScheme"] + "://" + host + (string)env["owin.RequestPathBase"]
                + Uri.EscapeUriString((string)env["owin.RequestPath"]) + (string.IsNullOrEmpty(query) ? "" : "?" + query));
            var request = new HttpRequestMessage(new HttpMethod((string)env["owin.RequestMethod"]), uri)
            {
                Content = new StreamContent((Stream)env["owin.RequestBody"])
            };
            foreach (var header in headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            if (env.TryGetValue("System.Net.Http.HttpRequestMessage", out var original) && original is HttpRequestMessage hostRequest)
            {
                foreach (var property in hostRequest.Properties)
                {
                    request.Properties[property.Key] = property.Value;
                }
            }
            request.Properties["MS_OwinEnvironment"] = env;
            return request;
        }

        static async Task WriteResponse(IDictionary<string, object> env, HttpResponseMessage response)
        {
            env["owin.ResponseStatusCode"] = (int)response.StatusCode;
            env["owin.ResponseReasonPhrase"] = response.ReasonPhrase;
            var headers = (IDictionary<string, string[]>)env["owin.ResponseHeaders"];
            var all = response.Content == null ? response.Headers : response.Headers.Concat(response.Content.Headers);
            foreach (var header in all)
            {
                headers[header.Key] = header.Value.ToArray();
            }
            if (response.Content != null)
            {
                await response.Content.CopyToAsync((Stream)env["owin.ResponseBody"]);
            }
        }
    }
}
