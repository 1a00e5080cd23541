// Stub: stands in for Microsoft.Owin.Hosting.StartOptions from Microsoft.Owin.Hosting (Katana, not served for net48):
// the URLs (HttpListener prefixes such as "http://+:7888/") a web app listens on.
using System.Collections.Generic;

namespace Microsoft.Owin.Hosting
{
    public class StartOptions
    {
        public StartOptions()
        {
            Urls = new List<string>();
        }

        public StartOptions(string url) : this()
        {
            Urls.Add(url);
        }

        public IList<string> Urls { get; private set; }
    }
}
