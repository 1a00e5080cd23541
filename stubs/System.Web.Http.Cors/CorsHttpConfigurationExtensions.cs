// Stub: stands in for System.Web.Http.CorsHttpConfigurationExtensions from Microsoft.AspNet.WebApi.Cors
// (not served for net48). EnableCors adds one CorsMessageHandler to the configuration (a second call only
// replaces the default policy, as in Web API); with no default policy the handler lets requests pass.
using System.Linq;
using System.Web.Http.Cors;

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        internal const string DefaultPolicyKey = "MS_CorsDefaultPolicy";

        public static void EnableCors(this HttpConfiguration httpConfiguration)
        {
            EnableCors(httpConfiguration, null);
        }

        public static void EnableCors(this HttpConfiguration httpConfiguration, EnableCorsAttribute defaultPolicy)
        {
            if (httpConfiguration == null)
            {
                throw new ArgumentNullException(nameof(httpConfiguration));
            }
            if (defaultPolicy != null)
            {
                httpConfiguration.Properties[DefaultPolicyKey] = defaultPolicy;
            }
            if (!httpConfiguration.MessageHandlers.OfType<CorsMessageHandler>().Any())
            {
                httpConfiguration.MessageHandlers.Add(new CorsMessageHandler(httpConfiguration));
            }
        }
    }
}
