// Part of the classic Swashbuckle stand-in (stubs/Swashbuckle.Core): answers "swagger/docs/{apiVersion}" with the
// Swagger 2.0 JSON of the API.
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Swashbuckle.Application;

namespace Swashbuckle.Swagger
{
    public class SwaggerDocsHandler : HttpMessageHandler
    {
        private readonly HttpConfiguration _httpConfig;
        private readonly SwaggerDocsConfig _docsConfig;

        public SwaggerDocsHandler(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            _httpConfig = httpConfig;
            _docsConfig = docsConfig;
        }

        /// <summary>The document for the request's host and virtual path root.</summary>
        public static JObject BuildDocument(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig, HttpRequestMessage request)
        {
            var generator = new SwaggerGenerator(httpConfig.Services.GetApiExplorer(), docsConfig.XmlCommentsPaths);
            var basePath = request.GetRequestContext()?.VirtualPathRoot ?? "/";
            return generator.GetSwagger(docsConfig.Version, docsConfig.Title, request.RequestUri.Authority, basePath, request.RequestUri.Scheme);
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var routeData = request.GetRouteData();
            object version = null;
            routeData?.Values.TryGetValue("apiVersion", out version);
            if (!string.Equals(version as string, _docsConfig.Version))
            {
                return Task.FromResult(request.CreateErrorResponse(HttpStatusCode.NotFound, "Unknown API version: " + version));
            }
            var doc = BuildDocument(_httpConfig, _docsConfig, request);
            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(doc.ToString(Formatting.Indented), Encoding.UTF8, "application/json"),
                RequestMessage = request,
            };
            return Task.FromResult(response);
        }
    }
}
