// Stub: stands in for System.Web.Http.Cors.CorsMessageHandler from Microsoft.AspNet.WebApi.Cors
// (not served for net48). Answers CORS preflight (OPTIONS with Access-Control-Request-Method) and adds
// Access-Control-Allow-Origin to other cross-origin responses, following the configuration's default policy.
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace System.Web.Http.Cors
{
    public class CorsMessageHandler : DelegatingHandler
    {
        readonly HttpConfiguration _configuration;

        public CorsMessageHandler(HttpConfiguration httpConfiguration)
        {
            _configuration = httpConfiguration;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var origin = request.Headers.TryGetValues("Origin", out var origins) ? origins.FirstOrDefault() : null;
            var policy = _configuration.Properties.TryGetValue(CorsHttpConfigurationExtensions.DefaultPolicyKey, out var p)
                ? p as EnableCorsAttribute : null;
            if (origin == null || policy == null)
            {
                return await base.SendAsync(request, cancellationToken);
            }

            var originAllowed = policy.AllowAnyOrigin || policy.Origins.Contains(origin, StringComparer.OrdinalIgnoreCase);
            var allowOrigin = policy.AllowAnyOrigin ? "*" : origin;

            if (request.Method == HttpMethod.Options && request.Headers.TryGetValues("Access-Control-Request-Method", out var methods))
            {
                var method = methods.FirstOrDefault() ?? "";
                var requestHeaders = request.Headers.TryGetValues("Access-Control-Request-Headers", out var hs)
                    ? hs.SelectMany(h => h.Split(',')).Select(h => h.Trim()).Where(h => h.Length > 0).ToList()
                    : new System.Collections.Generic.List<string>();
                var methodAllowed = policy.AllowAnyMethod || policy.Methods.Contains(method, StringComparer.OrdinalIgnoreCase);
                var headersAllowed = policy.AllowAnyHeader || requestHeaders.All(h => policy.Headers.Contains(h, StringComparer.OrdinalIgnoreCase));
                if (!originAllowed || !methodAllowed || !headersAllowed)
                {
                    return request.CreateResponse(HttpStatusCode.BadRequest);
                }
                var preflight = new HttpResponseMessage(HttpStatusCode.OK) { RequestMessage = request };
                preflight.Headers.Add("Access-Control-Allow-Origin", allowOrigin);
                preflight.Headers.Add("Access-Control-Allow-Methods", method);
                if (requestHeaders.Count > 0)
                {
                    preflight.Headers.Add("Access-Control-Allow-Headers", string.Join(",", requestHeaders));
                }
                return preflight;
            }

            var response = await base.SendAsync(request, cancellationToken);
            if (originAllowed && response != null && !response.Headers.Contains("Access-Control-Allow-Origin"))
            {
                response.Headers.Add("Access-Control-Allow-Origin", allowOrigin);
            }
            return response;
        }
    }
}
