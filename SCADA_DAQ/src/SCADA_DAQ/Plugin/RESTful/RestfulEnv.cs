/*
 * Static hand-off: RESTfulService.Start fills both properties before WebApp.Start, and
 * Startup.Configuration reads them.
 */
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.RESTful
{
    static class RestfulEnv
    {
        public static IApp AppRunTime { get; set; }

        public static RESTfulServiceConfig RESTfulServiceConfig { get; set; }
    }
}
