// Stub: stands in for Owin.IAppBuilder from the Owin package (not served for net48).
// A middleware given to Use is a Func<AppFunc, AppFunc> with AppFunc = Func<IDictionary<string, object>, Task>
// (the OWIN environment); Microsoft.Owin.Hosting's WebApp builds the pipeline from them.
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        IAppBuilder Use(object middleware, params object[] args);
    }
}
