/*
 * After an action runs, replaces its response body with a gzip-compressed copy when the client
 * accepts gzip, and labels the result as gzip-encoded JSON.
 */
using SCADA.CommonLib.Helper;
using System.Linq;
using System.Net.Http;
using System.Web.Http.Filters;

namespace SCADA_DAQ.Plugin.RESTful
{
    public class DeflateCompressionAttribute: ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext actContext)
        {
            // Only the first Accept-Encoding value is examined, so "deflate, gzip" leaves the body
            // uncompressed.
            var encodingType = actContext?.ActionContext.Request.Headers.AcceptEncoding?.FirstOrDefault()?.Value;

            if (encodingType != null && encodingType.Contains("gzip"))
            {
                // Blocks on .Result to read the body synchronously. A response without content
                // gets an empty gzip-labelled body.
                var src = actContext.Response.Content?.ReadAsByteArrayAsync().Result; 
                actContext.Response.Content = new ByteArrayContent(src==null? new byte[]{} : GzipHelper.Compress(src));
                // Content-Type becomes application/json whatever the action produced.
                actContext.Response.Content.Headers.Remove("Content-Type");
                actContext.Response.Content.Headers.ContentEncoding.Add("gzip");
                actContext.Response.Content.Headers.Add("Content-Type", "application/json");
            }
            base.OnActionExecuted(actContext);
        }
    }
}
