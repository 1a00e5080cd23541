// Stub: stands in for System.Web.Http.Cors.EnableCorsAttribute from Microsoft.AspNet.WebApi.Cors
// (not served for net48). Holds the allowed origins, headers and methods ("*" = any) that the CORS
// message handler (CorsMessageHandler) applies.
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Http.Cors
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class EnableCorsAttribute : Attribute
    {
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = Split(origins);
            Headers = Split(headers);
            Methods = Split(methods);
        }

        public IList<string> Origins { get; }

        public IList<string> Headers { get; }

        public IList<string> Methods { get; }

        public bool AllowAnyOrigin => Origins.Contains("*");

        public bool AllowAnyHeader => Headers.Contains("*");

        public bool AllowAnyMethod => Methods.Contains("*");

        static IList<string> Split(string value)
        {
            return (value ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
        }
    }
}
