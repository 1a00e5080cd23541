// Part of the System.Web.Http.SelfHost stand-in (stubs/): the configuration of a self-hosted Web API server,
// standing in for Microsoft.AspNet.WebApi.SelfHost's HttpSelfHostConfiguration.
using System;
using System.ServiceModel;
using System.Web.Http;

namespace System.Web.Http.SelfHost
{
    public class HttpSelfHostConfiguration : HttpConfiguration
    {
        private readonly Uri _baseAddress;

        public HttpSelfHostConfiguration(string baseAddress)
            : this(CreateBaseAddress(baseAddress))
        {
        }

        public HttpSelfHostConfiguration(Uri baseAddress)
            : base(new HttpRouteCollection(EnsureTrailingSlash(baseAddress).AbsolutePath))
        {
            _baseAddress = EnsureTrailingSlash(baseAddress);
        }

        /// <summary>
        /// Exact: only requests for the base address's host name are served; StrongWildcard (the default) and
        /// WeakWildcard: any host name, on every local address.
        /// </summary>
        public HostNameComparisonMode HostNameComparisonMode { get; set; } = HostNameComparisonMode.StrongWildcard;

        /// <summary>The HttpListener prefix for the base address and comparison mode.</summary>
        internal string ListenerPrefix
        {
            get
            {
                string host;
                switch (HostNameComparisonMode)
                {
                    case HostNameComparisonMode.Exact:
                        host = _baseAddress.Host;
                        break;
                    case HostNameComparisonMode.WeakWildcard:
                        host = "*";
                        break;
                    default:
                        host = "+";
                        break;
                }
                return string.Format("{0}://{1}:{2}{3}", _baseAddress.Scheme, host, _baseAddress.Port, _baseAddress.AbsolutePath);
            }
        }

        private static Uri CreateBaseAddress(string baseAddress)
        {
            if (baseAddress == null) throw new ArgumentNullException(nameof(baseAddress));
            return new Uri(baseAddress, UriKind.Absolute);
        }

        private static Uri EnsureTrailingSlash(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            var s = uri.GetLeftPart(UriPartial.Path);
            return s.EndsWith("/") ? new Uri(s) : new Uri(s + "/");
        }
    }
}
