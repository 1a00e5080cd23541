// Stub: stands in for Swagger.Net.Application.HttpConfigurationExtensions from Swagger.Net (not served for net48).
// EnableSwagger(...).EnableSwaggerUi() serves the Swagger 2.0 JSON built from Web API's ApiExplorer at
// "swagger/docs/{apiVersion}" and a page listing the operations at "swagger", through the Swashbuckle.Core stand-in.
using System;
using System.Web.Http;
using Swashbuckle.Application;

namespace Swagger.Net.Application
{
    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure = null)
        {
            return Swashbuckle.Application.HttpConfigurationExtensions.EnableSwagger(httpConfig, configure);
        }
    }
}
