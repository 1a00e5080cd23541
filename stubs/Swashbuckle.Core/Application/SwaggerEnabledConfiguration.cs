// Part of the classic Swashbuckle stand-in (stubs/Swashbuckle.Core): maps the Swagger description route and, on
// EnableSwaggerUi, a plain HTML page at "swagger".
using System.Web.Http;
using Swashbuckle.Swagger;

namespace Swashbuckle.Application
{
    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration _httpConfig;
        private readonly SwaggerDocsConfig _docsConfig;

        public SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            _httpConfig = httpConfig;
            _docsConfig = docsConfig;
            httpConfig.Routes.MapHttpRoute(
                name: "swagger_docs",
                routeTemplate: "swagger/docs/{apiVersion}",
                defaults: null,
                constraints: null,
                handler: new SwaggerDocsHandler(httpConfig, docsConfig));
        }

        public void EnableSwaggerUi()
        {
            _httpConfig.Routes.MapHttpRoute(
                name: "swagger_ui",
                routeTemplate: "swagger",
                defaults: null,
                constraints: null,
                handler: new SwaggerUiHandler(_httpConfig, _docsConfig));
        }
    }
}
