// Stub: stands in for Katana's Microsoft.Owin.Builder.AppBuilder (Microsoft.Owin, not served for net48):
// collects Func<AppFunc, AppFunc> middleware in order and chains it, ending in a 404.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    internal class AppBuilder : IAppBuilder
    {
        readonly List<Func<AppFunc, AppFunc>> _middleware = new List<Func<AppFunc, AppFunc>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.Ordinal);

        public IAppBuilder Use(object middleware, params object[] args)
        {
            if (middleware is Func<AppFunc, AppFunc> func)
            {
                _middleware.Add(func);
                return this;
            }
            throw new NotSupportedException($"Middleware of type {middleware?.GetType().FullName ?? "null"} is not supported; use Func<AppFunc, AppFunc>.");
        }

        public AppFunc Build()
        {
            AppFunc app = env =>
            {
                env[OwinKeys.ResponseStatusCode] = 404;
                return Task.FromResult(0);
            };
            for (var i = _middleware.Count - 1; i >= 0; i--)
            {
                app = _middleware[i](app);
            }
            return app;
        }
    }
}
