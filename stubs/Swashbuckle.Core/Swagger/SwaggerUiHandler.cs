// Part of the classic Swashbuckle stand-in (stubs/Swashbuckle.Core): answers "swagger" with a plain HTML page that
// lists the operations of the Swagger document (no scripts), in place of the swagger-ui assets.
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Swashbuckle.Application;

namespace Swashbuckle.Swagger
{
    public class SwaggerUiHandler : HttpMessageHandler
    {
        private readonly HttpConfiguration _httpConfig;
        private readonly SwaggerDocsConfig _docsConfig;

        public SwaggerUiHandler(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            _httpConfig = httpConfig;
            _docsConfig = docsConfig;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var doc = SwaggerDocsHandler.BuildDocument(_httpConfig, _docsConfig, request);
            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(RenderPage(doc, _docsConfig.Version), Encoding.UTF8, "text/html"),
                RequestMessage = request,
            };
            return Task.FromResult(response);
        }

        private static string RenderPage(JObject doc, string version)
        {
            string E(object s) => WebUtility.HtmlEncode(s?.ToString() ?? "");
            var basePath = ((string)doc["basePath"] ?? "/").TrimEnd('/');
            var title = (string)doc["info"]?["title"];
            var sb = new StringBuilder();
            sb.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>").Append(E(title)).Append("</title></head><body>\n");
            sb.Append("<h1>").Append(E(title)).Append(" (").Append(E(version)).Append(")</h1>\n");
            sb.Append("<p><a href=\"").Append(E(basePath + "/swagger/docs/" + version)).Append("\">swagger/docs/").Append(E(version)).Append("</a></p>\n");
            sb.Append("<table border=\"1\" cellpadding=\"4\"><tr><th>Method</th><th>Path</th><th>Parameters</th><th>Summary</th></tr>\n");
            foreach (var path in ((JObject)doc["paths"]).Properties())
            {
                foreach (var op in ((JObject)path.Value).Properties())
                {
                    var parameters = (op.Value["parameters"] as JArray)?.Select(p => (string)p["name"] + " (" + (string)p["in"] + ")") ?? Enumerable.Empty<string>();
                    sb.Append("<tr><td>").Append(E(op.Name.ToUpperInvariant())).Append("</td><td>").Append(E(path.Name))
                      .Append("</td><td>").Append(E(string.Join(", ", parameters))).Append("</td><td>").Append(E(op.Value["summary"]))
                      .Append("</td></tr>\n");
                }
            }
            sb.Append("</table>\n</body></html>\n");
            return sb.ToString();
        }
    }
}
