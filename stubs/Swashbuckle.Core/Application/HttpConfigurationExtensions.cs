// Part of the classic Swashbuckle stand-in (stubs/Swashbuckle.Core): the EnableSwagger entry point on HttpConfiguration.
using System;
using System.Web.Http;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        /// <summary>
        /// Serves the Swagger 2.0 description of the configuration's API at "swagger/docs/{apiVersion}".
        /// </summary>
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure = null)
        {
            var docsConfig = new SwaggerDocsConfig();
            configure?.Invoke(docsConfig);
            return new SwaggerEnabledConfiguration(httpConfig, docsConfig);
        }
    }
}
