// Stub: stands in for Microsoft.Owin.Hosting.WebApp from Microsoft.Owin.Hosting (Katana, not served for net48).
// Start<TStartup> creates TStartup, calls its Configuration(IAppBuilder), and serves the built OWIN pipeline on
// an HttpListener for the given URLs; disposing the result stops listening and frees the ports.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web.Http.SelfHost;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start<TStartup>(StartOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            if (options.Urls.Count == 0)
            {
                throw new ArgumentException("No URL to listen on.", nameof(options));
            }

            var builder = new AppBuilder();
            var appDisposing = new CancellationTokenSource();
            builder.Properties["host.OnAppDisposing"] = appDisposing.Token;
            var startup = Activator.CreateInstance(typeof(TStartup));
            var configuration = typeof(TStartup).GetMethod("Configuration", BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(IAppBuilder) }, null);
            if (configuration == null)
            {
                throw new EntryPointNotFoundException($"No 'Configuration(IAppBuilder)' method was found in class '{typeof(TStartup).FullName}'.");
            }
            configuration.Invoke(startup, new object[] { builder });

            var bridge = new HttpListenerBridge(options.Urls.ToList(), new OwinPipelineHandler(builder.Build()));
            var app = new WebAppHandle(bridge, appDisposing);
            try
            {
                bridge.Start();
            }
            catch
            {
                app.Dispose();
                throw;
            }
            return app;
        }

        public static IDisposable Start<TStartup>(string url)
        {
            return Start<TStartup>(new StartOptions(url));
        }
    }

    /// <summary>
    /// What WebApp.Start returns: disposing it stops the listener (the ports are freed) and signals
    /// "host.OnAppDisposing" so middleware can release what it holds.
    /// </summary>
    internal sealed class WebAppHandle : IDisposable
    {
        readonly HttpListenerBridge _bridge;
        readonly CancellationTokenSource _appDisposing;
        int _disposed;

        public WebAppHandle(HttpListenerBridge bridge, CancellationTokenSource appDisposing)
        {
            _bridge = bridge;
            _appDisposing = appDisposing;
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 1)
            {
                return;
            }
            _bridge.Dispose();
            _appDisposing.Cancel();
            _appDisposing.Dispose();
        }
    }
}
